/*
 * Keeps one in-memory map per data type for the whole process, keyed by each object's Id. Every
 * closed DataCacheEntry<T> has its own static instance, so Add<Foo> and Find<Foo> share one map
 * while other types stay separate.
 */
using System.Collections.Generic;
using System.Linq;
namespace ClientSDK.Renrevel {
  public static class DataCache {
    private class DataCacheEntry<T> : Dictionary<string, T>, DataLookup<T> where T : class, DataObject {
      public void Add(T obj) {
        // Uses indexer assignment, so adding an object whose Id is already present replaces the
        // earlier object instead of throwing.
        this[obj.Id] = obj;
      }

      public void Add(List<T> objs) {
        foreach (var obj in objs) {
          Add(obj);
        }
      }

      public void Add(T[] objs) {
        foreach (var obj in objs) {
          Add(obj);
        }
      }

      public T Find(string id) {
        // TryGetValue leaves retObj null when the id is absent, so a miss returns null.
        T retObj;
        TryGetValue(id, out retObj);
        return retObj;
      }

      public bool Contains(string id) {
        return ContainsKey(id);
      }

      public bool Contains(T obj) {
        return ContainsKey(obj.Id);
      }

      /// <summary>
      /// ToArray, ToList and ToMap return copies, so later changes to the cache do not show in
      /// them.
      /// </summary>
      public T[] ToArray() {
        return ToList().ToArray();
      }

      public List<T> ToList() {
        return new List<T>(Values);
      }
      public Dictionary<string, T> ToMap() {
        return new Dictionary<string, T>(this);
      }

      private static DataCacheEntry<T> _instance;
      public static DataCacheEntry<T> Instance {
        get { 
          return _instance ?? (_instance = new DataCacheEntry<T>());
        }
      }
    }

    private static DataCacheEntry<T> GetCacheEntry<T>() where T : class, DataObject {
      return DataCacheEntry<T>.Instance;
    }

    public static void Add<T>(T obj) where T : class, DataObject {
      GetCacheEntry<T>().Add(obj);
    }

    public static void Add<T>(List<T> objs) where T : class, DataObject {
      GetCacheEntry<T>().Add(objs);
    }

    public static void Add<T>(T[] objs) where T : class, DataObject {
      GetCacheEntry<T>().Add(objs);
    }

    public static T Find<T>(string id) where T : class, DataObject {
      return GetCacheEntry<T>().Find(id);
    }

    public static void Clear<T>() where T : class, DataObject {
      GetCacheEntry<T>().Clear();
    }

    /// <summary>
    /// Returns the live cache itself rather than a copy, so lookups through it see later Add and
    /// Clear calls.
    /// </summary>
    public static DataLookup<T> Find<T>() where T : class, DataObject {
      return GetCacheEntry<T>();
    }
  }
}
