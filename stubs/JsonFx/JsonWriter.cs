// Stands in for JsonFx.Json's JsonWriter; the mapping is handed to Newtonsoft.Json.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonWriterSettings
    {
        public int MaxDepth { get; set; }
        /// <summary>When set, an object whose type differs from the declared one carries its type name under this member.</summary>
        public string TypeHintName { get; set; }
        public bool UseXmlSerializationAttributes { get; set; }
        public bool PrettyPrint { get; set; }
    }

    public class JsonWriter : IDisposable
    {
        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            TextWriter = new StringWriter(output);
            Settings = settings ?? new JsonWriterSettings();
        }

        public JsonWriterSettings Settings { get; private set; }

        /// <summary>The text being written; an object that writes itself puts its JSON here.</summary>
        public TextWriter TextWriter { get; private set; }

        public void Write(object value)
        {
            var hinted = Settings.TypeHintName != null;
            var serializer = JsonMapping.CreateSerializer(hinted);
            serializer.Formatting = Settings.PrettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            var output = new Newtonsoft.Json.JsonTextWriter(TextWriter) { Formatting = serializer.Formatting };
            if (!hinted)
            {
                serializer.Serialize(output, value);
            }
            else
            {
                JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
                JsonMapping.RenameHints(token, "$type", Settings.TypeHintName).WriteTo(output);
            }
            output.Flush();
        }

        public void Dispose()
        {
            TextWriter.Flush();
        }
    }
}
