using JsonFx.Json;
namespace ClientSDK.Renrevel {
  /// <summary>
  /// Provides full client based access to object data that is embedded within an object.  The data can change as
  /// it is all client controlled.  When these are serialized, the embedded data is serialized with it.
  /// </summary>
  public abstract class ObjectContainer<T> : ObjectAccessor<T> where T : class, IdReferenceable 
  {
    public ObjectContainer()
    {
    }

    [JsonConstructor]
    public ObjectContainer(T obj) {
      _obj = obj;
    }

    private T _obj;

    /// <summary>
    /// Serializes as the embedded object itself. The JsonConstructor rebuilds the container from
    /// that same value.
    /// </summary>
    [JsonValue]
    public override T Get() {
      return _obj;
    }

    public override void Set(T obj)
    {
      _obj = obj;
    }

    public override string Id
    {
      get {
        // Null when no object is held.
        return _obj == null ? null : _obj.Id;
      }
    }
  }
}
