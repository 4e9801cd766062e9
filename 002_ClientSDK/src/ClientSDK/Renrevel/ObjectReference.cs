namespace ClientSDK.Renrevel {
  /// <summary>
  /// Provides client based access to an arbitrary object.  This object can either be retrieved from a cache or
  /// asynchronous web based API that will pull back the object metadata from the server.
  /// </summary>
  public abstract class ObjectReference<T> : ObjectAccessor<T> where T : class, IdReferenceable {
    public ObjectReference() {
    }

    [JsonFx.Json.JsonConstructor]
    public ObjectReference(string id) {
      _id = id;
    }

    public ObjectReference(T obj) {
      Set(obj);
    }

    private string _id;

    /// <summary>
    /// Serializes as just the id string. The JsonConstructor rebuilds the reference from it.
    /// </summary>
    [JsonFx.Json.JsonValue]
    public override string Id
    {
      get
      {
        return _id;
      }
    }

    public override void Set(T obj)
    {
      // Only the id is kept, not the object; Get must resolve it again. Passing null clears the
      // id.
      _id = obj != null ? obj.Id : null;
    }
  }
}
