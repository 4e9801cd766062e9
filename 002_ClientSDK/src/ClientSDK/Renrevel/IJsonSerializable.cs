using JsonFx.Json;

namespace ClientSDK.Renrevel {
  /// <summary>
  /// An object that writes its own JSON; it is read back through its [JsonConstructor].
  /// </summary>
  public interface IJsonSerializable {
    void WriteJson(JsonWriter writer);
  }
}
