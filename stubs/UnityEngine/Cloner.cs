// Part of the engine stand-in (not a Unity API): Object.Instantiate's copy. It copies a GameObject tree
// with its components and the fields Unity would serialize (public or [SerializeField]; values, strings,
// structs, engine objects, arrays, lists and [Serializable] classes), pointing references to objects
// inside the tree at their copies. Stand-in components (this assembly) have their private fields copied too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 7;

        internal static Object Clone(Object original)
        {
            if (original is null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // An object that is neither a GameObject nor a component has every instance field
            // copied in this stub, private ones included. Unity copies only the serialized fields
            // of such an object.
            var source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source is null)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(), 0, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source, map);
            foreach (var pair in map)
            {
                var component = pair.Key as Component;
                if (!(component is null) && !(component is Transform))
                {
                    CopyFields(component, pair.Value, component.GetType(), map, 0, false);
                }
            }
            root.m_name = source.m_name + "(Clone)";
            root.transform.m_localPosition = source.transform.position;
            root.transform.m_localRotation = source.transform.rotation;
            root.transform.m_localScale = source.transform.lossyScale;
            EngineLoop.AddToScene(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.m_name, false);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.m_localPosition = source.transform.m_localPosition;
            go.transform.m_localRotation = source.transform.m_localRotation;
            go.transform.m_localScale = source.transform.m_localScale;
            foreach (var component in source.m_components)
            {
                if (component is Transform || component.m_destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.m_gameObject = go;
                var behaviour = component as Behaviour;
                if (!(behaviour is null))
                {
                    ((Behaviour)copy).m_enabled = behaviour.m_enabled;
                }
                go.m_components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.m_children)
            {
                var childCopy = CloneTree(child.m_gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Copies the serialized fields of type and its bases below the engine's own classes.</summary>
        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth, bool allFields)
        {
            for (var t = type; t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                bool standIn = allFields || t.Assembly == typeof(Object).Assembly;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || standIn || field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    object value;
                    if (TryCopy(field.GetValue(source), field.FieldType, map, depth, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsCore(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform);
        }

        private static bool TryCopy(object value, Type type, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (typeof(Object).IsAssignableFrom(type))
            {
                object mapped;
                if (!(value is null) && map.TryGetValue(value, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
            {
                return true;
            }
            if (depth >= MaxDepth || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (value is null)
            {
                // In this stub, a null array, list or [Serializable] class value is copied as
                // null. Unity's serializer gives such a field an empty array, an empty list or a
                // new instance.
                return type.IsArray || IsList(type) || type.IsDefined(typeof(SerializableAttribute), false);
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                var element = type.GetElementType();
                var result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (!TryCopy(array.GetValue(i), element, map, depth + 1, out item))
                    {
                        return false;
                    }
                    result.SetValue(item, i);
                }
                copy = result;
                return true;
            }
            if (IsList(type))
            {
                var element = type.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(type);
                foreach (var entry in (IList)value)
                {
                    object item;
                    if (!TryCopy(entry, element, map, depth + 1, out item))
                    {
                        return false;
                    }
                    result.Add(item);
                }
                copy = result;
                return true;
            }
            // Only a value whose runtime type equals the field's declared type is copied here; a
            // derived value leaves the field uncopied. Unity's serializer, without
            // SerializeReference, copies it as the declared type.
            if (type.IsClass && !type.IsAbstract && value.GetType() == type && type.IsDefined(typeof(SerializableAttribute), false))
            {
                var serializable = type;
                copy = serializable.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(serializable, true) : RuntimeHelpers.GetUninitializedObject(serializable);
                CopyFields(value, copy, value.GetType(), map, depth + 1, false);
                return true;
            }
            return false;
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }
    }
}
