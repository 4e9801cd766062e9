// Part of the engine stand-in (not a Unity API): calls Unity's messages (Awake, Update, SendMessage,
// Invoke, ...) by name through reflection, private and inherited methods too, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>The methods of that name with at most one parameter, from the most derived class that declares one.</summary>
        private static MethodInfo[] Find(Type type, string name)
        {
            lock (s_methods)
            {
                MethodInfo[] found;
                if (!s_methods.TryGetValue((type, name), out found))
                {
                    var list = new List<MethodInfo>();
                    for (var t = type; t != null && list.Count == 0; t = t.BaseType)
                    {
                        foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (method.Name == name && !method.ContainsGenericParameters && method.GetParameters().Length <= 1)
                            {
                                list.Add(method);
                            }
                        }
                    }
                    found = list.ToArray();
                    s_methods[(type, name)] = found;
                }
                return found;
            }
        }

        /// <summary>Calls the method and returns what it returns; null when there is none or it threw (the exception is logged).</summary>
        internal static object Call(MonoBehaviour target, string name, object value)
        {
            bool found;
            return Call(target, name, value, out found);
        }

        private static object Call(MonoBehaviour target, string name, object value, out bool found)
        {
            MethodInfo chosen = null;
            foreach (var method in Find(target.GetType(), name))
            {
                var parameters = method.GetParameters();
                bool fits = parameters.Length == 0 ? value == null : value == null || parameters[0].ParameterType.IsInstanceOfType(value);
                if (chosen == null || fits)
                {
                    chosen = method;
                    if (fits)
                    {
                        break;
                    }
                }
            }
            found = chosen != null;
            if (chosen == null)
            {
                return null;
            }
            var arguments = chosen.GetParameters().Length == 0 ? null : new[] { value ?? DefaultOf(chosen.GetParameters()[0].ParameterType) };
            try
            {
                return chosen.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>Sends the message; a method that returns an IEnumerator runs as a coroutine. Returns whether the target has the method.</summary>
        internal static bool Send(MonoBehaviour target, string name, object value)
        {
            bool found;
            var result = Call(target, name, value, out found);
            var routine = result as IEnumerator;
            if (routine != null && !target.m_destroyed)
            {
                target.StartCoroutine(routine);
            }
            return found;
        }
    }
}
