using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Manager for pooled and plain instantiation; kept as one instance that survives level loads, with
/// a registry mapping prefab names to the pool that owns them.
/// </summary>
public class ObjMgr : MonoBehaviour {
    /// <summary>
    /// Per-second count of plain instantiations of one prefab above which a warning is logged; only
    /// used while velocity monitoring runs.
    /// </summary>
    public int VelocityThreshold = 2;    
    public bool MonitorVelocity;

    public Transform DynamicObjects { get; private set; }

    /// <summary>
    /// Built once in Awake; pools created afterwards are unknown until RefreshPoolRegistry is
    /// called again.
    /// </summary>
    private Dictionary<string /*prefab name*/, ObjectPool> _poolRegistry;
    private Dictionary<string, int> _velocity = new Dictionary<string, int>();
    private static ObjMgr _instance;

    /// <summary>
    /// Lookup order: cached instance, then any in the scene, then a new one from the resource
    /// prefab.
    /// </summary>
    public static ObjMgr Instance {
        get {
            if (_instance == null) 
            {
                _instance = (ObjMgr)FindObjectOfType(typeof(ObjMgr));
                if (_instance == null)
                {
                    _instance = InstantiateResource<ObjMgr>("Prefabs/ObjectManager", null);
                }
            }

            return _instance;
        }
    }

    public void Start() {
        DynamicObjects = new GameObject("DynamicObjects").transform;

        // make sure these are default
        DynamicObjects.position = Vector3.zero;
        DynamicObjects.rotation = Quaternion.identity;
    }

    /// <summary>
    /// DynamicObjects is not kept across level loads, so each new level gets its own.
    /// </summary>
    public void OnLevelWasLoaded(int level) {
        Start();
    }

    /// <summary>
    /// Forced off before the check below, so the monitoring coroutine never starts from Awake,
    /// whatever the inspector value.
    /// </summary>
    public void Awake() {
        MonitorVelocity = false;

        // A second manager destroys itself, so only the first keeps the registry and the instance
        // slot.
        if (_instance != null) {
            Object.Destroy(gameObject);
        } else {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            RefreshPoolRegistry();
        }

        if (MonitorVelocity) {
            StartCoroutine(MonitorVelocityCo());
        }
    }

    /// <summary>
    /// Prefab names must be unique across all pools; a duplicate keeps the first pool found and
    /// logs an error.
    /// </summary>
    public void RefreshPoolRegistry() {
        _poolRegistry = new Dictionary<string, ObjectPool>();
        var pools = FindObjectsOfType<ObjectPool>();

        foreach (ObjectPool pool in pools) {
            foreach (ObjectPool.PoolTriggerGroup group in pool.Groups) {
                foreach (ObjectPool.PoolTriggerGroupItem item in group.Items) {
                    // Keys are names, not prefab references, because instances are matched back by
                    // their name when destroyed.
                    var name = item.Prefab.name;
                    if (_poolRegistry.ContainsKey(name)) {
                        Debug.LogError("Duplicate prefab name across object pools: " + name);
                        continue;
                    }

                    _poolRegistry[name] = pool;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates a resource prefab
    /// </summary>
    /// <param name="path">Path to resource</param>
    /// <returns>The instantiated GameObject</returns>
    public static GameObject InstantiateResource(string path) {
        var prefab = Resources.Load<GameObject>(path);
        
        if (prefab != null)
        {
            #pragma warning disable 0618
            return (GameObject)Object.Instantiate(prefab);
            #pragma warning restore 0618
        }
        
        return null;
    }

    /// <summary>
    /// Instantiates a resource prefab and checks for a component on the instance.
    /// Use to create a UI element for instance.
    /// </summary>
    /// <param name="path">Path to prefab</param>
    /// <param name="parent">Parent of the instantiation</param>
    /// <returns>Returns the component of the prefab instance, or null if missing</returns>
    public static T InstantiateResource<T>(string path, Transform parent = null) where T : Component {
        var go = InstantiateResource(path);
        if (go != null) {
            go.transform.parent = parent;
        }
        return go != null ? go.GetComponent<T>() : null;
    }

    /// <summary>
    /// Get or create a singleton of the given type. If no GameObject exists with
    /// an attached component of the given then one will be created with that component.
    /// Otherwise the existing singleton is returned.
    /// </summary>
    /// <returns>The singleton</returns>
    public static T GetOrCreateSingleton<T>(Transform parent = null) where T : Component {
        var existing = FindObjectOfType<T>();
        if (existing == null) {
            existing = CreateObjectWithComponent<T>(parent);
        }

        return existing;
    }

    /// <summary>
    /// Get or create a singleton from an objected stored in Resources
    /// </summary>
    /// <returns>The singleton</returns>
    /// <param name="path">Path.</param>
    /// <param name="parent">Parent.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T GetOrCreateSingletonFromResource<T>(string path, Transform parent = null) where T : Component {
        var existing = FindObjectOfType<T>();
        if (existing == null) {
            existing = InstantiateResource<T>(path, parent);
        }

        return existing;
    }

    /// <summary>
    /// Instiates a GameObject containing the given compondnt
    /// </summary>
    /// <returns>The object with component.</returns>
    /// <param name="parent">If specified, the parent of the GameObject instantiation</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T CreateObjectWithComponent<T>(Transform parent = null) where T : Component {
        // The object initializer sets the parent right after creation, before the component is
        // added.
        var go = new GameObject(typeof(T).Name) { 
            transform = { parent = parent } 
        };
        
        var component = go.AddComponent<T>();
        return component;
    }
    
    /// <summary>
    /// Throws if any pool lacks a group with this name, because ObjectPool.Trigger(string) throws
    /// on unknown groups.
    /// </summary>
    public void Trigger(string triggerGroup) {
        Object[] pools = FindObjectsOfType(typeof(ObjectPool));
        foreach (ObjectPool pool in pools) {
            pool.Trigger(triggerGroup);
        }
    }

    /// <summary>
    /// Instantiate a pooled prefab, if it is found in an object pool  
    /// </summary>
    /// <returns>The GameObject instance</returns>
    /// <param name="prefab">The prefab name</param>
    /// <param name="parent">The parent to instantiate the prefab under</param>
    /// <param name="worldPos">The world position for the instance</param>
    public GameObject Instantiate(string prefabName, Transform parent = null, Vector3 worldPos = default(Vector3)) {
        // With no parent given, pooled instances go under DynamicObjects, which exists only after
        // Start.
        return InstantiateFromPool(prefabName, parent ?? DynamicObjects, worldPos);
    }

    /// <summary>
    /// Instantiate a prefab, trying the object pools first
    /// </summary>
    /// <returns>The GameObject instance</returns>
    /// <param name="prefab">The prefab</param>
    /// <param name="parent">The parent to instantiate the prefab under</param>
    /// <param name="worldPos">The world position for the instance</param>
    public GameObject Instantiate(GameObject prefab, Transform parent = null, Vector3 worldPos = default(Vector3)) {
        if (prefab == null) {
            return null;
        }

        // Pool first; a null result means the prefab is not pooled, so it is created normally.
        var go = Instantiate(prefab.name, parent, worldPos);
        if (go == null) {
            go = DefaultInstantiate(prefab, worldPos, Quaternion.identity);
            if (go != null) {
                // The fallback keeps a null parent when none is given, unlike the pooled path
                // which uses DynamicObjects.
                go.transform.parent = parent;
            }
        }

        return go;
    }

    /// <summary>
    /// Instantiates a prefab from the pool with the given name and returns the component
    /// of type T on the instance instead of the GameObject
    /// </summary>
    /// <returns>The instance component</returns>
    /// <param name="prefabName">Prefab name</param>
    /// <param name="parent">The parent to instantiate the prefab under</param>
    /// <param name="worldPos">The world position for the instance</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public T Instantiate<T>(string prefabName, Transform parent = null, Vector3 worldPos = default(Vector3)) where T : Component {
        GameObject go = Instantiate(prefabName, parent, worldPos);

        T component = null;
        if (go != null) {
            component = go.GetComponent<T>();

            // An instance without the component goes back to its pool, or is destroyed if the pool
            // refuses it.
            if (component == null) {
                Debug.LogWarning(string.Format("Couldn't find component {0} on prefab {1}", typeof(T).Name, prefabName));
                Destroy(go);
            }
        }

        return component;
    }

    /// <summary>
    /// Instantiates a prefab and returns the component
    /// of type T on the instance instead of the GameObject 
    /// Try's to instantiate from the pool first and then 
    /// does a default instantiation if needed
    /// </summary>
    /// <returns>The instance component</returns>
    /// <param name="prefab">The prefab .</param>
    /// <param name="parent">If specified, the parent of the instance</param>
    /// <param name="worldPos">The world position for the instance</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public T Instantiate<T>(GameObject prefab, Transform parent = null, Vector3 worldPos = default(Vector3)) where T : Component {
        // prefab must not be null here; the name is read before any check.
        var component = Instantiate<T>(prefab.name, parent, worldPos);
        if (component == null) {
            // Second attempt through the GameObject overload, which tries the pool again and then
            // instantiates normally.
            var go = Instantiate(prefab, parent, worldPos);
            if (go != null) {
                component = go.GetComponent<T>();
            }
        }

        return component;
    }

    /// <summary>
    /// Instantiate a prefab from the resources folder under the given
    /// path.
    /// </summary>
    /// <returns>The instantiated GameObject</returns>
    /// <param name="path">The path</param>
    /// <param name="parent">The parent to instantiate the prefab under</param>
    public GameObject InstantiateFromResources(string path, Transform parent = null) {
        var prefab = Resources.Load<GameObject>(path);
        if (prefab == null) {
            return null;
        }
        
        return Instantiate(prefab, parent);
    }

    /// <summary>
    /// Instantiate a prefab from the resources folder under the given
    /// path.
    /// </summary>
    /// <returns>The instantiated GameObject</returns>
    /// <param name="path">The path</param>
    /// <param name="parent">The parent to instantiate the prefab under</param>
    public T InstantiateFromResources<T>(string path, Transform parent = null) where T : Component {
        var prefab = Resources.Load<GameObject>(path);
        if (prefab == null) {
            return null;
        }
        
        return Instantiate<T>(prefab, parent);
    }

    private GameObject DefaultInstantiate(GameObject prefab, Vector3 worldPos, Quaternion rotation) {
        if (MonitorVelocity) {
            int velocity;
            // A missing key leaves velocity at 0, so the first creation stores 1.
            _velocity.TryGetValue(prefab.name, out velocity);
            _velocity[prefab.name] = velocity + 1;
        }

        #pragma warning disable 0618
        return (GameObject)Object.Instantiate(prefab, worldPos, rotation);
        #pragma warning restore 0618
    }
    
    private GameObject InstantiateFromPool(string prefabName, Transform parent, Vector3 worldPos) {
        if (_poolRegistry == null || string.IsNullOrEmpty(prefabName)) {
            return null;
        }
        
        // Strips the clone suffix so "Enemy(Clone) " maps to the "Enemy" key.
        prefabName = prefabName.Replace("(Clone)", string.Empty).Trim();
        
        GameObject go = null;
        ObjectPool pool = null;
        _poolRegistry.TryGetValue(prefabName, out pool);

        if (pool != null) {
            go = pool.Instantiate(prefabName, parent, worldPos);
        }
        
        return go;
    }

    /// <summary>
    /// Destroy the given GameObject
    /// </summary>
    /// <param name="obj">The GameObject to destroy</param>
    public void Destroy(GameObject obj) {
        // Try to return to the pool, and fall back to standard
        // destroy if that fails
        if (Application.isPlaying) {
            // Falls back to a plain destroy when the name is not pooled or the pool is full.
            ObjectPool pool = null;
            var prefabName = obj.name.Replace("(Clone)", string.Empty).Trim();
            // Fails with a null reference if the registry was never built, for example when this
            // instance destroyed itself as a duplicate.
            _poolRegistry.TryGetValue(prefabName, out pool);
            if (pool == null || !pool.ReturnToPool(obj)) {
                Object.Destroy(obj);
            }
        } else {
            Object.DestroyImmediate(obj);
        }   
    }

    public void DestroyChildren(Transform t, params Transform[] excluding) {
        // Children are gathered first so that reparenting into a pool does not change the
        // collection while it is being iterated.
        var children = new List<GameObject>();
        foreach (Transform child in t) {
            if (excluding != null && excluding.Contains(child)) {
                continue;
            }

            children.Add(child.gameObject);
        }

        children.ForEach(child => Destroy(child));
    }

    #region Diagnostics
    private IEnumerator MonitorVelocityCo() {
        _velocity = new Dictionary<string, int>();
        var wait = new WaitForSeconds(1.0f);

        while (true) {
            // Keys are copied because the loop writes to the dictionary.
            var keys = _velocity.Keys.ToArray();
            foreach (string key in keys) {
                int velocity = _velocity[key];
                if (velocity > VelocityThreshold) {
                    Debug.LogWarning(string.Format("{0} has been instatiated {1} time(s) in the past second. Consider pooling.", key, velocity));
                }

                // Every counter is reset each second, so the threshold applies per second.
                _velocity[key] = 0;
            }

            yield return wait;
        }
    }
    #endregion
}

/// <summary>
/// Keeps pooled instances of the prefabs in its trigger groups, preloading
/// them when a group is triggered and preserving them across level loads.
/// </summary>
public class ObjectPool : MonoBehaviour {
    public string Name;
    public List<PoolTriggerGroup> Groups;
    
    private Dictionary<string, Queue<GameObject>> _pool;
    private Dictionary<string, PoolTriggerGroupItem> _registry;
    private Transform _transform;

    /// <summary>
    /// The constructor default is replaced by serialized data when the component is loaded.
    /// </summary>
    public ObjectPool() {
        // Instantiate default trigger group
        Groups = new List<PoolTriggerGroup>() {
            new PoolTriggerGroup() { Name = "Default" }
        };
    }

    public static void TriggerAllPools(string name) {
        ObjectPool[] pools = FindObjectsOfType<ObjectPool>();
        foreach (ObjectPool pool in pools) {
            pool.Trigger(name);
        }
    }
	
	public void Awake() {
		DontDestroyOnLoad(gameObject);

        _transform = transform;
        _pool = new Dictionary<string, Queue<GameObject>>();
        _registry = new Dictionary<string, PoolTriggerGroupItem>();

        // Add throws on a duplicate prefab name within this pool.
        foreach (var group in Groups) {
            foreach (var item in group.Items) {
                _registry.Add(item.Prefab.name, item);
            }
        }
	}
	
	public void Start() {
		// LoadOnStart groups are preloaded as soon as the pool starts.
		Groups.Where(x => x.LoadOnStart).ForEach(x => Trigger(x));
	}
	
	/// <summary>
	/// Only pooled instances of non-KeepAlive groups are destroyed on a level load; KeepAlive
	/// groups stay warm across levels.
	/// </summary>
	public void OnLevelWasLoaded(int level) {
		CleanupNonKeepAlives();
	}
	
	public void CleanupNonKeepAlives() {
		foreach (var group in Groups) {
			if (group.KeepAlive) {
				continue;
			}
			
			foreach (var item in group.Items) {
				Queue<GameObject> queue = null;
				_pool.TryGetValue(item.Prefab.name, out queue);

				while (queue != null && queue.Count > 0) {
					Destroy(queue.Dequeue());
				}
			}
		}
	}
	
	public void Trigger(PoolTriggerGroup group) {
        if (!group.EnablePooling) {
            return;
        }

		foreach (var item in group.Items) {
			var name = item.Prefab.name;
			if (!_pool.ContainsKey(name)) {
				_pool[name] = new Queue<GameObject>();
			}
			
			if (group.AsyncLoad) {
				// Preload is capped at SizeLimit because ReturnToPool refuses anything past the
				// limit.
				StartCoroutine(PopulatePoolAsync(name, Math.Min(item.PreloadAmount, item.SizeLimit)));
			} else {
				PopulatePool(name, Math.Min(item.PreloadAmount, item.SizeLimit));
			}
		}	
	}
	
	public void Trigger(string triggerGroup) {
        var group = Groups.FirstOrDefault(x => x.Name == triggerGroup);
        if (group == null) {
            throw new ApplicationException(string.Format("A trigger group names {0} was not found", triggerGroup));
        }

        Trigger(group);
	}
	
	public bool HasPrefab(string name) {
		return _registry.ContainsKey(name);
	}
	
	public GameObject Instantiate(string name, Transform parent, Vector3 worldPos = default(Vector3)) {
		GameObject instance = null;
		Queue<GameObject> queue = null;
		
		// An empty or missing queue falls back to creating a new instance, if the name is
		// registered.
		_pool.TryGetValue(name, out queue);
		
		if (queue != null && queue.Count > 0) {
			instance = queue.Dequeue();
		} else {
			instance = InstantiateFromRegistry(name);
		}

		if (instance != null) {
		    instance.transform.parent = parent;
		    // The position is set after parenting and is in world space.
		    instance.transform.position = worldPos;
			instance.SetActive(true);
		}
		
		return instance;
	}
	
	public bool ReturnToPool(GameObject obj) {
		if (obj == null) {
			return false;
		}
		
		// The exact name is required; InstantiateFromRegistry names instances after the key so
		// that this lookup matches.
		var name = obj.name;
		if (!_pool.ContainsKey(name)) {
			return false;
		}
		
		var queue = _pool[name];
		var item = _registry[name];
		// A full queue returns false, so the caller destroys the object instead.
		if (queue.Count >= item.SizeLimit) {
			return false;
		}
		queue.Enqueue(obj);
		
		var tr = obj.transform;
		// Parked under the pool, which survives level loads, and deactivated until it is reused.
		tr.parent = _transform;
		obj.SetActive(false);
		
		return true;
	}

	[Serializable]
	public class PoolTriggerGroup {	
		public string Name;
		public bool LoadOnStart;
		public bool KeepAlive;
		public PoolTriggerGroupItem[] Items;
		public bool EnablePooling = true;
		public bool AsyncLoad = true;
	}

	[Serializable]
	public class PoolTriggerGroupItem {
		public GameObject Prefab;
		public int PreloadAmount;
		public int SizeLimit;
	}
	
	#region private
	private GameObject InstantiateFromRegistry(string name) {
		GameObject instance = null;
        PoolTriggerGroupItem item = null;
		
		_registry.TryGetValue(name, out item);
		if (item != null) {
			#pragma warning disable 0618
			instance = (GameObject)Instantiate(item.Prefab);
			#pragma warning restore 0618
			// Removes the clone suffix so the instance name equals the registry key.
			instance.name = name;
		}

		return instance;
	}
	
	private IEnumerator PopulatePoolAsync(string name, int count) {
        // At most about 50 ms of real time for creations in one frame before yielding.
        var slicer = new TimeSlicer(0.05f);
		while (count > 0) {
			PoolNewInstance(name);
			count--;
			
			if (slicer.CheckAndReset()) {
				yield return null;
			}
		}
	}
	
	private void PopulatePool(string name, int count) {			
		while (count > 0) {
			PoolNewInstance(name);
			count--;
		}
	}

	private void PoolNewInstance(string name) {
		// ReturnToPool accepts a null from an unknown name and returns false for it; an instance
		// it refuses (the queue is full) is destroyed.
		var instance = InstantiateFromRegistry(name);
		if (!ReturnToPool(instance)) {
			Destroy(instance);
		}
	}
	#endregion
}
