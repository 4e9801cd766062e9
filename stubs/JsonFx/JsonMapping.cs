// Stands in for JsonFx.Json's object mapping, with the rules the game's data classes rely on, on
// top of Newtonsoft.Json: every field and every property with a getter and a setter (any
// visibility, so state kept in protected fields survives a save), JsonName, JsonIgnore,
// JsonConstructor/JsonFactoryMethod (build from the whole JSON value), JsonValue (written as that
// value), objects that write themselves (IJsonSerializable.WriteJson), enums as names, and untyped
// values read as Dictionary<string, object>, object[], int, long, double, string or bool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    internal static class JsonMapping
    {
        private static readonly Resolver SharedResolver = new Resolver();

        public static JsonSerializer CreateSerializer(bool typeHints)
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = SharedResolver,
                TypeNameHandling = typeHints ? TypeNameHandling.Auto : TypeNameHandling.None,
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                DateParseHandling = DateParseHandling.None
            });
        }

        /// <summary>
        /// Renames every type hint member; when writing, a hinted array ({"$type", "$values"}) is
        /// written as the plain array.
        /// </summary>
        public static JToken RenameHints(JToken token, string from, string to)
        {
            foreach (var child in token.Children().ToList())
            {
                RenameHints(child is JProperty property ? property.Value : child, from, to);
            }
            if (token is JObject obj)
            {
                if (from == "$type" && obj["$values"] is JArray values)
                {
                    if (obj.Parent != null)
                    {
                        obj.Replace(values);
                    }
                    return values;
                }
                if (obj.Property(from) is JProperty hint)
                {
                    hint.Replace(new JProperty(to, hint.Value));
                }
            }
            return token;
        }

        private class Resolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
                var dictionary = contract as JsonDictionaryContract;
                if (dictionary != null && dictionary.DictionaryKeyType != null && dictionary.DictionaryKeyType.IsEnum)
                {
                    dictionary.DictionaryKeyResolver = key => EnumName(Enum.Parse(dictionary.DictionaryKeyType, key));
                }
                if (dictionary != null ? dictionary.DictionaryValueType == null : contract is JsonArrayContract array && array.CollectionItemType == null)
                {
                    ((JsonContainerContract)contract).ItemConverter = new UntypedConverter();
                }
                if (type == typeof(object))
                {
                    contract.Converter = new UntypedConverter();
                }
                else if (type.IsEnum)
                {
                    contract.Converter = new EnumConverter();
                }
                else
                {
                    var converter = new ValueConverter(type);
                    if (converter.CanRead || converter.CanWrite)
                    {
                        contract.Converter = converter;
                    }
                }
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    // Members of any visibility are collected here, inherited ones included, so
                    // private and protected fields are written and read. JsonFx.Json itself maps
                    // only public fields and properties.
                    foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsData(member) && names.Add(member.Name))
                        {
                            members.Add(member);
                        }
                    }
                }
                return members;
            }

            private static bool IsData(MemberInfo member)
            {
                if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
                {
                    return false;
                }
                if (member is FieldInfo field)
                {
                    return !field.IsDefined(typeof(CompilerGeneratedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType);
                }
                if (member is PropertyInfo property && property.GetIndexParameters().Length == 0)
                {
                    return property.SetMethod != null && (property.GetMethod != null || member.IsDefined(typeof(JsonNameAttribute), true));
                }
                return false;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var field = member as FieldInfo;
                property.Ignored = false;
                property.Readable = field != null || ((PropertyInfo)member).GetMethod != null;
                property.Writable = field != null ? !field.IsInitOnly : true;
                var name = member.GetCustomAttribute<JsonNameAttribute>(true);
                if (name != null)
                {
                    property.PropertyName = name.Name;
                    property.Readable &= name.Mode != JsonNameAttribute.ReadWriteMode.ReadOnly;
                }
                return property;
            }
        }

        /// <summary>Writes the JsonValue member or lets the object write itself; reads through JsonConstructor or JsonFactoryMethod.</summary>
        private class ValueConverter : JsonConverter
        {
            private readonly MethodInfo _writeJson;
            private readonly MemberInfo _value;
            private readonly MethodBase _factory;

            public ValueConverter(Type type)
            {
                _writeJson = type.GetInterface("IJsonSerializable")?.GetMethod("WriteJson");
                const BindingFlags instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                _value = type.GetProperties(instance).FirstOrDefault(p => p.IsDefined(typeof(JsonValueAttribute), true))
                    ?? (MemberInfo)type.GetMethods(instance).FirstOrDefault(m => m.GetParameters().Length == 0 && m.IsDefined(typeof(JsonValueAttribute), true));
                _factory = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.GetParameters().Length == 1 && m.IsDefined(typeof(JsonFactoryMethodAttribute)))
                    ?? (MethodBase)type.GetConstructors(instance).FirstOrDefault(c => c.GetParameters().Length == 1 && c.IsDefined(typeof(JsonConstructorAttribute)));
            }

            public override bool CanRead { get { return _factory != null; } }
            public override bool CanWrite { get { return _writeJson != null || _value != null; } }
            public override bool CanConvert(Type objectType) { return true; }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (_writeJson != null)
                {
                    var text = new StringBuilder();
                    var settings = new JsonWriterSettings
                    {
                        TypeHintName = serializer.TypeNameHandling == TypeNameHandling.None ? null : "__type"
                    };
                    using (var own = new JsonWriter(text, settings))
                    {
                        _writeJson.Invoke(value, new object[] { own });
                    }
                    writer.WriteRawValue(text.ToString());
                    return;
                }
                var member = _value is PropertyInfo property ? property.GetValue(value) : ((MethodInfo)_value).Invoke(value, null);
                serializer.Serialize(writer, member);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var argument = serializer.Deserialize(reader, _factory.GetParameters()[0].ParameterType);
                return _factory is ConstructorInfo constructor ? constructor.Invoke(new[] { argument }) : _factory.Invoke(null, new[] { argument });
            }
        }

        /// <summary>Enums are written as the name first declared for the value, and read from a name or a number.</summary>
        private class EnumConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return true; }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(EnumName(value));
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                if (reader.TokenType == JsonToken.String)
                {
                    return Enum.Parse(type, (string)reader.Value, true);
                }
                return Enum.ToObject(type, reader.Value);
            }
        }

        internal static string EnumName(object value)
        {
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => Equals(f.GetValue(null), value));
            return field != null ? field.Name : value.ToString();
        }

        /// <summary>Values declared as object: hinted objects as their type, others as plain collections and numbers.</summary>
        private class UntypedConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type objectType) { return true; }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Plain(JToken.Load(reader), serializer);
            }

            private static object Plain(JToken token, JsonSerializer serializer)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        var hint = token["$type"];
                        var type = hint == null ? null : Type.GetType((string)hint, false);
                        if (type != null)
                        {
                            return token.ToObject(type, serializer);
                        }
                        var map = new Dictionary<string, object>();
                        foreach (var property in ((JObject)token).Properties())
                        {
                            map[property.Name] = Plain(property.Value, serializer);
                        }
                        return map;
                    case JTokenType.Array:
                        return token.Select(item => Plain(item, serializer)).ToArray();
                    case JTokenType.Integer:
                        var number = ((JValue)token).Value;
                        return number is long whole && whole >= int.MinValue && whole <= int.MaxValue ? (int)whole : number;
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}
