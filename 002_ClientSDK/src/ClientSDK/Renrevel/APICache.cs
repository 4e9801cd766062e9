namespace ClientSDK.Renrevel {
  /// <summary>
  /// String storage that keeps GET replies between runs (see CachingGetCall).
  /// </summary>
  public interface APICache {
    bool HasKey(string key);
    string LoadString(string key, string defaultValue);
    void StoreString(string key, string value);
    void DeleteKey(string key);
  }
}
