namespace ClientSDK.Renrevel {
  /// <summary>
  /// Every object of one type held in DataCache.
  /// </summary>
  public interface DataLookup<T> where T : class, DataObject {
    int Count { get; }
    System.Collections.Generic.List<T> ToList();
    T[] ToArray();
  }
}
