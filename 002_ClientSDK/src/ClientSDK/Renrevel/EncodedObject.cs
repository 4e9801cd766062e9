/*
 * Holds a value that travels in JSON as a Base64 string of its UTF-8 JSON text. Get decodes the
 * text the first time it runs and caches the result.
 */
using System.Text;
using ClientSDK.Utils;
using JsonFx.Json;

namespace ClientSDK.Renrevel {
  public class EncodedObject<T> : IJsonSerializable where T : class {
    private T _obj;
    private string _encodedData;

    public EncodedObject() {
    }

    [JsonConstructor]
    public EncodedObject(string encodedData) {
      _encodedData = encodedData;
    }

    public void WriteJson(JsonWriter writer) {
      var obj = Get();
      if (obj == null) {
        writer.Write(obj);
      }
      else {
        // Base64 text contains no characters that JSON must escape, so quoting it by hand gives a
        // valid string. For example, {} is written as "e30=".
        writer.TextWriter.Write(string.Format("\"{0}\"", Encode()));
      }
    }

    public string Encode() {
      var data = Json.GetJsonString(Get(), false, true);
      var bytesToEncode = Encoding.UTF8.GetBytes(data);
      var encodedText = System.Convert.ToBase64String(bytesToEncode);
      return encodedText;
    }

    public T Get() {
      if (_obj == null && !string.IsNullOrEmpty(_encodedData)) {
        var decodedBytes = System.Convert.FromBase64String(_encodedData);
        var data = Encoding.UTF8.GetString(decodedBytes);
        _obj = Json.GetObjectFromJson<T>(data);
      }
      return _obj;
    }

    /// <summary>
    /// Set(null) does not clear the stored encoded text, so a later Get decodes that text again.
    /// </summary>
    public void Set(T d) {
      _obj = d;
    }

    public static implicit operator T(EncodedObject<T> d) {
      return d == null ? null : d.Get();
    }
  }
}
