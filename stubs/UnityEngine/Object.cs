// Stands in for UnityEngine.Object: the base of every engine object. A destroyed object equals null,
// as in Unity; Destroy takes effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_name;
        internal bool m_destroyed;

        /// <summary>
        /// Reading or setting the name of a destroyed object still works in this stub and gives the
        /// stored name, unlike Unity, which throws a MissingReferenceException.
        /// </summary>
        public string name
        {
            get { var component = this as Component; return component is null ? m_name : component.m_gameObject.m_name; }
            set { var component = this as Component; if (component is null) m_name = value; else component.m_gameObject.m_name = value; }
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!(obj is null))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyObject(Object obj, float t = 0f)
        {
            Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!(obj is null))
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        /// <summary>Keeps the object's whole hierarchy alive through Application.LoadLevel.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (!(go is null))
            {
                go.transform.root.m_gameObject.m_persistent = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = Cloner.Clone(original);
            var go = clone as GameObject ?? (clone as Component)?.m_gameObject;
            if (!(go is null))
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = EngineLoop.FindAll(typeof(T));
            var result = new T[found.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineLoop.FindAll(type).ToArray();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed;
            bool bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !(obj is null) && !obj.m_destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other is null && m_destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
