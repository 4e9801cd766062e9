/*
 * Wraps JsonFx reading and writing with shared settings, where a __type property carries type
 * hints so objects can be rebuilt as their concrete types. JSON written with useTypeHint false
 * lacks that property, so a reader has no hint to pick a derived type and uses the declared one.
 */
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;

namespace ClientSDK.Utils
{
	public static class Json
	{
		public static T GetObjectFromJson<T>(string json)
		{
			JsonReaderSettings settings = new JsonReaderSettings
			{
				TypeHintName = "__type"
			};
			return new JsonReader(json, settings).Deserialize<T>();
		}

		public static Dictionary<TKey, TValue> GetDictionaryFromJson<TKey, TValue>(string json, bool useTypeHint = true)
		{
			JsonReaderSettings settings = new JsonReaderSettings();
			if (useTypeHint)
			{
				settings.TypeHintName = "__type";
			}
			return new JsonReader(json, settings).Deserialize<Dictionary<TKey, TValue>>();
		}

		public static string GetJsonString(object o, bool prettyPrint = false, bool useTypeHint = true)
		{
			StringBuilder stringBuilder = new StringBuilder();
			JsonWriterSettings jsonWriterSettings = new JsonWriterSettings();
			// Caps object nesting at 50 levels, bounding how far serialization walks into deep or
			// self-referencing graphs.
			jsonWriterSettings.MaxDepth = 50;
			if (useTypeHint)
			{
				jsonWriterSettings.TypeHintName = "__type";
			}
			// Lets XmlSerialization attributes on the written types decide member names and which
			// members are written.
			jsonWriterSettings.UseXmlSerializationAttributes = true;
			jsonWriterSettings.PrettyPrint = prettyPrint;
			using (JsonWriter jsonWriter = new JsonWriter(stringBuilder, jsonWriterSettings))
			{
				jsonWriter.Write(o);
			}
			return stringBuilder.ToString();
		}
	}
}
