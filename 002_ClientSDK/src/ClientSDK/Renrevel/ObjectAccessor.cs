using System.Collections.Generic;

namespace ClientSDK.Renrevel {
  /// <summary>
  ///  Generic interface for referencing game objects
  /// </summary>
  public abstract class ObjectAccessor<T> where T : class, IdReferenceable {
    /// <summary>
    ///   The game object identifier
    /// </summary>
    public abstract string Id { get; }

    /// <summary>
    ///     Get the game object.
    /// </summary>
    /// <returns></returns>
    public abstract T Get();

    public abstract void Set(T obj);

    public static T[] Dereference<R>(System.Collections.Generic.List<R> list) where R : ObjectReference<T> {
      return Dereference(list.ToArray());
    }

    /// <summary>
    /// References whose Get returns null are dropped, so the result can be shorter than the input
    /// and its indexes need not line up with it.
    /// </summary>
    public static T[] Dereference<R>(R[] list) where R : ObjectReference<T> {
      var r = new System.Collections.Generic.List<T>();
      foreach (ObjectReference<T> re in list) {
        var value = re.Get();
        if (value != null) {
          r.Add(value);
        }
      }
      return r.ToArray();
    }
  }
}
