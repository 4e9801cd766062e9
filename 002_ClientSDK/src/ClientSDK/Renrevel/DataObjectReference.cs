/*
 * Resolves a referenced data object by its Id through DataCache, and lets JsonFx build the
 * reference from a bare Id string.
 */
using JsonFx.Json;

namespace ClientSDK.Renrevel
{
	public abstract class DataObjectReference<T>
		: ObjectReference<T> where T : class, DataObject
	{
		public DataObjectReference()
			: base()
		{
		}

		public DataObjectReference(T obj)
			: base(obj)
		{
		}

		[JsonConstructor]
		public DataObjectReference(string id)
			: base(id)
		{
		}

		public override T Get()
		{
			// A null Id yields null without touching the cache.
			return (Id == null) ? null : DataCache.Find<T>(Id);
		}
	}
}
