/*
 * Keeps one combined delegate per message name in a static table. AddListener joins a handler onto
 * the delegate for its name. RemoveListener takes one handler back out and drops the name when
 * none are left. Broadcast looks up the delegate as the exact Action type of its own arguments and
 * invokes it. The first listener added under a name fixes the delegate type for that name until
 * every listener under it is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named messages between objects that don't know each other, with up to three arguments: listeners
/// added under a name get every Broadcast of it, in the order they were added. A listener's argument
/// types must match the broadcast's.
/// </summary>
public static class Messenger
{
    /// <summary>
    /// Each value is a multicast delegate whose runtime type is the Action type shared by all
    /// listeners under its key.
    /// </summary>
    private static readonly Dictionary<string, Delegate> s_listeners = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Action handler) { Add(eventType, handler); }
    public static void AddListener<T>(string eventType, Action<T> handler) { Add(eventType, handler); }
    public static void AddListener<T, U>(string eventType, Action<T, U> handler) { Add(eventType, handler); }
    public static void AddListener<T, U, V>(string eventType, Action<T, U, V> handler) { Add(eventType, handler); }

    public static void RemoveListener(string eventType, Action handler) { Remove(eventType, handler); }
    public static void RemoveListener<T>(string eventType, Action<T> handler) { Remove(eventType, handler); }
    public static void RemoveListener<T, U>(string eventType, Action<T, U> handler) { Remove(eventType, handler); }
    public static void RemoveListener<T, U, V>(string eventType, Action<T, U, V> handler) { Remove(eventType, handler); }

    public static void Broadcast(string eventType)
    {
        Action handler = Get<Action>(eventType);
        if (handler != null) handler();
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        Action<T> handler = Get<Action<T>>(eventType);
        if (handler != null) handler(arg1);
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        Action<T, U> handler = Get<Action<T, U>>(eventType);
        if (handler != null) handler(arg1, arg2);
    }

    public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
    {
        Action<T, U, V> handler = Get<Action<T, U, V>>(eventType);
        if (handler != null) handler(arg1, arg2, arg3);
    }

    private static void Add(string eventType, Delegate handler)
    {
        Delegate current;
        s_listeners.TryGetValue(eventType, out current);
        // Types must match exactly. For example, an Action<object> handler is refused where
        // Action<string> listeners exist; it is logged and never called.
        if (current != null && current.GetType() != handler.GetType())
        {
            Debug.LogError(string.Format("Listener for {0} takes {1}, but its listeners take {2}", eventType, handler.GetType().Name, current.GetType().Name));
            return;
        }
        // Combining with a null current yields the handler itself. Adding the same handler twice
        // makes it run twice per broadcast.
        s_listeners[eventType] = Delegate.Combine(current, handler);
    }

    private static void Remove(string eventType, Delegate handler)
    {
        Delegate current;
        if (s_listeners.TryGetValue(eventType, out current))
        {
            // Delegate.Remove takes out only the last occurrence, so one copy of a handler added
            // twice stays. An emptied name is dropped, which lets a later Add register another
            // Action type under it.
            current = Delegate.Remove(current, handler);
            if (current == null)
            {
                s_listeners.Remove(eventType);
            }
            else
            {
                s_listeners[eventType] = current;
            }
        }
    }

    private static T Get<T>(string eventType) where T : class
    {
        Delegate current;
        // A name without listeners is not an error, and the broadcast simply does nothing.
        if (!s_listeners.TryGetValue(eventType, out current))
        {
            return null;
        }
        // On a mismatch, for example Broadcast<int> to Action<string> listeners, the error is
        // logged and no listener runs.
        T handler = current as T;
        if (handler == null)
        {
            Debug.LogError(string.Format("Broadcast of {0} with {1} does not match its listeners ({2})", eventType, typeof(T).Name, current.GetType().Name));
        }
        return handler;
    }
}
