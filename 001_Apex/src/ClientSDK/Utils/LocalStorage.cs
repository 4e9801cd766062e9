using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClientSDK.Utils
{
	/// <summary>
	/// Singleton store over PlayerPrefs that records every key it writes, so DeleteAll can remove
	/// exactly those keys and no others.
	/// </summary>
	public class LocalStorage : ClientSDK.Renrevel.APICache
	{
		/// <summary>
		/// Every stored value gets this prefix, while the key list holds the bare key, so both must
		/// stay in step.
		/// </summary>
		static readonly string PREFIX = "FentaRio.Data.";
		static readonly string KEYLIST_KEY = "FentaRio.Keys";
		private static readonly LocalStorage _instance = new LocalStorage();
		public static LocalStorage Instance
		{
			get { return _instance; }
		}

		// Keys
		// Colleciton that holds keys. This is for Json serialization only
		public class KeySet : HashSet<string>
		{
			public KeySet() : base() { }
			[JsonFx.Json.JsonConstructor]
			public KeySet(string[] keys) : base(keys) { }

			[JsonFx.Json.JsonValue]
			public List<string> Values()
			{
				return new List<string>(this);
			}
		}

		// Collection that holds stored Keys
		private KeySet _keyList = null;

		// Loads the key list from PlayerPrefs
		private void LoadKeyList()
		{
			if (PlayerPrefs.HasKey(KEYLIST_KEY))
			{
				_keyList = Json.GetObjectFromJson<KeySet>(PlayerPrefs.GetString(KEYLIST_KEY));
			}
		}

		// Stores the key list in PlayerPrefs
		private void StoreKeyList()
		{
			PlayerPrefs.SetString(KEYLIST_KEY, Json.GetJsonString(_keyList, false, true));
			PlayerPrefs.Save();
		}

		// Gets the key list, constructing one if necessary
		private KeySet KeyList
		{
			get
			{
				// The list is loaded at most once and cached after that, and a missing entry is
				// saved right away as an empty list.
				if (_keyList == null)
				{
					LoadKeyList();

					if (_keyList == null)
					{
						_keyList = new KeySet();
						StoreKeyList();
					}
				}
				return _keyList;
			}
		}

		////////////////////////
		//		String		  //
		////////////////////////
		public void StoreString(string key, string value)
		{
			// The key list is rewritten and saved on every store, so each write also costs a full
			// serialization of all keys.
			KeyList.Add(key);
			PlayerPrefs.SetString(PREFIX + key, value);
			StoreKeyList();
		}

		////////////////////////
		//		Int			  //
		////////////////////////
		public void StoreInt(string key, int value)
		{
			KeyList.Add(key);
			PlayerPrefs.SetInt(PREFIX + key, value);
			StoreKeyList();
		}

		////////////////////////
		//		Float		  //
		////////////////////////
		public void StoreFloat(string key, float value)
		{
			KeyList.Add(key);
			PlayerPrefs.SetFloat(PREFIX + key, value);
			StoreKeyList();
		}

		////////////////////////
		//		Object		  //
		////////////////////////
		public void StoreObject(string key, object value)
		{
			// Convert the object to a json string
			string asString = Json.GetJsonString(value, false, true);
			StoreString(key, asString);
		}

		// Load String from storage
		public string LoadString(string key, string defaultValue = null)
		{
			return PlayerPrefs.GetString(PREFIX + key, defaultValue);
		}

		// Load Int from storage
		public int LoadInt(string key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(PREFIX + key, defaultValue);
		}

		// Load Float from storage
		public float LoadFloat(string key, float defaultValue = 0)
		{
			return PlayerPrefs.GetFloat(PREFIX + key, defaultValue);
		}

		// Load object from storage
		public T LoadObject<T>(string key) where T : class
		{
			// Returns null when the key is absent, so the JSON parser is never handed a default
			// string.
			if (!HasKey(key))
			{
				return null;
			}

			return Json.GetObjectFromJson<T>(LoadString(key));
		}

		// Does the data exist
		public bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(PREFIX + key);
		}

		// Delete a specific key
		public void DeleteKey(string key)
		{
			KeyList.Remove(key);
			PlayerPrefs.DeleteKey(PREFIX + key);
			StoreKeyList();
		}

		// Deletes all stored keys and saves the emptied key list
		public void DeleteAll()
		{
			// Deleting happens before Clear, since the loop needs the names to remove each
			// prefixed entry.
			foreach (var key in KeyList)
			{
				PlayerPrefs.DeleteKey(PREFIX + key);
			}
			KeyList.Clear();
			StoreKeyList();
		}
	}
}
