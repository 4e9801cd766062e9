/*
 * Stores a value whose JSON text is GZip-compressed and then DES-encrypted through Crypto before
 * it is written as a JSON string. Get reverses these steps once and caches the resulting object.
 */
using ClientSDK.Utils;
using JsonFx.Json;

namespace ClientSDK.Renrevel {
  public class EncryptedObject<T> : IJsonSerializable where T : class {
    private T _obj;
    private string _encryptedData;

    public EncryptedObject() {
    }

    [JsonConstructor]
    public EncryptedObject(string encryptedData) {
      _encryptedData = encryptedData;
    }

    public void WriteJson(JsonWriter writer) {
      var obj = Get();
      if (obj == null) {
        writer.Write(obj);
      } else {
        writer.TextWriter.Write(string.Format("\"{0}\"", Encrypt()));
      }
    }

    public string Encrypt() {
      var data = Json.GetJsonString(Get(), false, true);
      var compressedData = GZip.Compress(data);
      var encryptedText = Crypto.DESEncrypt(compressedData);
      return encryptedText;
    }

    public T Get() {
      // Decryption runs only while no object is cached, so after Set(null) the original encrypted
      // text is decrypted again.
      if (_obj == null && !string.IsNullOrEmpty(_encryptedData)) {
        var decryptedData = Crypto.DESDecrypt(_encryptedData, null);
        var data = GZip.Decompress(decryptedData);
        _obj = Json.GetObjectFromJson<T>(data);
      }
      return _obj;
    }

    public void Set(T d) {
      _obj = d;
    }

    /// <summary>
    /// A null wrapper converts to null instead of throwing.
    /// </summary>
    public static implicit operator T(EncryptedObject<T> d) {
      return d == null ? null : d.Get();
    }
  }
}
