// Stands in for UnityEngine.GameObject: a named, tagged, layered object holding components and, through
// its Transform, children. Objects built as assets (prefab templates) stay out of the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_inScene;
        internal bool m_persistent;
        private Transform m_transform;

        /// <summary>
        /// A plain field that takes any string, unlike Unity, whose tag setter throws when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>Builds an object in the scene, or outside it as an asset (a prefab template) that only Instantiate copies.</summary>
        internal GameObject(string name, bool inScene)
        {
            m_name = name;
            m_transform = (Transform)AddComponentInternal(typeof(Transform));
            if (inScene)
            {
                EngineLoop.AddToScene(this);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var parent = m_transform.m_parent;
                return m_activeSelf && (parent is null || parent.m_gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy && m_inScene)
            {
                EngineLoop.ActiveChanged(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and the ones its RequireComponent attributes name); Awake and OnEnable run at once when the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            // No check stops a second Transform or a second component marked
            // DisallowMultipleComponent, unlike Unity, which logs an error and returns null for
            // such an addition.
            var component = AddComponentInternal(componentType);
            if (m_inScene)
            {
                EngineLoop.AddToScene(component);
            }
            return component;
        }

        private static readonly List<Type> s_adding = new List<Type>();

        internal Component AddComponentInternal(Type componentType)
        {
            s_adding.Add(componentType);
            try
            {
                foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (var required in require.Types)
                    {
                        if (required != null && !s_adding.Exists(adding => required.IsAssignableFrom(adding)) && GetComponent(required) == null)
                        {
                            AddComponent(required);
                        }
                    }
                }
            }
            finally
            {
                s_adding.Remove(componentType);
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>Finds a component by its class name.</summary>
        public Component GetComponent(string type)
        {
            foreach (var component in m_components)
            {
                var componentType = component.GetType();
                if ((componentType.Name == type || componentType.FullName == type) && !component.m_destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return Cast<T>(GetComponents(typeof(T)));
        }

        public Component[] GetComponents(Type type)
        {
            var found = new List<Component>();
            Collect(type, false, true, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        /// <summary>The first component of the type on this object or its descendants, active ones only.</summary>
        public Component GetComponentInChildren(Type type)
        {
            var found = new List<Component>();
            Collect(type, true, false, found);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(type, true, includeInactive, found);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; !(t is null); t = t.m_parent)
            {
                if (t.m_gameObject.activeInHierarchy)
                {
                    var component = t.m_gameObject.GetComponent(typeof(T));
                    if (!(component is null))
                    {
                        return (T)(object)component;
                    }
                }
            }
            return default(T);
        }

        private void Collect(Type type, bool children, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_destroyed)
                {
                    found.Add(component);
                }
            }
            if (children)
            {
                foreach (var child in m_transform.m_children)
                {
                    child.m_gameObject.Collect(type, true, includeInactive, found);
                }
            }
        }

        private static T[] Cast<T>(Component[] components)
        {
            var result = new T[components.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)(object)components[i];
            }
            return result;
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, private methods too.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (var component in m_components.ToArray())
                {
                    var behaviour = component as MonoBehaviour;
                    if (!(behaviour is null) && !behaviour.m_destroyed)
                    {
                        received |= Messages.Send(behaviour, methodName, value);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>SendMessage to this object and all its descendants.</summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored: every call passes DontRequireReceiver, so no error
            // is logged when nothing on this object or its descendants receives the message,
            // unlike Unity, which logs one under the default RequireReceiver.
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (var child in m_transform.m_children.ToArray())
            {
                child.m_gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>Finds an active object by name, or by a path such as "Root/Child".</summary>
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in EngineLoop.Objects())
            {
                if (go.m_name == parts[0] && go.activeInHierarchy && (parts.Length == 1 || go.m_transform.m_parent is null))
                {
                    if (parts.Length == 1)
                    {
                        return go;
                    }
                    var child = go.m_transform.Find(parts[1]);
                    if (!(child is null) && child.m_gameObject.activeInHierarchy)
                    {
                        return child.m_gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined just gives null in this stub, unlike Unity, which throws
            // for an undefined tag.
            foreach (var go in EngineLoop.Objects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }
}
