// Stands in for JsonFx.Json's JsonReader; the parsing and mapping are handed to Newtonsoft.Json.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReaderSettings
    {
        /// <summary>The member that names an object's type; null reads it as plain data.</summary>
        public string TypeHintName { get; set; }
    }

    public class JsonReader
    {
        private readonly string _input;
        private readonly JsonReaderSettings _settings;

        public JsonReader(string input) : this(input, new JsonReaderSettings())
        {
        }

        public JsonReader(string input, JsonReaderSettings settings)
        {
            _input = input;
            _settings = settings ?? new JsonReaderSettings();
        }

        public static T Deserialize<T>(string input)
        {
            return new JsonReader(input).Deserialize<T>();
        }

        public T Deserialize<T>()
        {
            return (T)Deserialize(typeof(T));
        }

        private object Deserialize(Type type)
        {
            if (string.IsNullOrWhiteSpace(_input))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(_input))
            {
                DateParseHandling = Newtonsoft.Json.DateParseHandling.None
            };
            JToken token = JToken.ReadFrom(reader);
            if (_settings.TypeHintName != null)
            {
                token = JsonMapping.RenameHints(token, _settings.TypeHintName, "$type");
            }
            return token.ToObject(type, JsonMapping.CreateSerializer(_settings.TypeHintName != null));
        }
    }
}
