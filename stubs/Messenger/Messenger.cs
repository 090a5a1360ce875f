// Stands in for the Advanced C# Messenger: named events over the Callback delegates.
using System;
using System.Collections.Generic;

/// <summary>
/// The library throws ListenerException when a handler's signature differs from the one already
/// held for a name; here the mismatch is accepted, and nothing in this stub throws that exception.
/// </summary>
public static class Messenger
{
    public class ListenerException : Exception
    {
        public ListenerException(string msg) : base(msg)
        {
        }
    }

    // Per event name, one combined delegate per signature, so one name may carry several signatures.
    static readonly Dictionary<string, List<Delegate>> eventTable = new Dictionary<string, List<Delegate>>();
    static readonly List<string> permanentMessages = new List<string>();

    public static void MarkAsPermanent(string eventType)
    {
        permanentMessages.Add(eventType);
    }

    public static void Cleanup()
    {
        foreach (string key in new List<string>(eventTable.Keys))
        {
            if (!permanentMessages.Contains(key))
            {
                eventTable.Remove(key);
            }
        }
    }

    static void Add(string eventType, Delegate handler)
    {
        List<Delegate> list;
        if (handler == null)
        {
            return;
        }
        if (!eventTable.TryGetValue(eventType, out list))
        {
            eventTable[eventType] = list = new List<Delegate>();
        }
        int i = list.FindIndex(d => d.GetType() == handler.GetType());
        if (i < 0)
        {
            list.Add(handler);
        }
        else
        {
            list[i] = Delegate.Combine(list[i], handler);
        }
    }

    /// <summary>
    /// Removing from an unknown name, or with a signature not held under it, is silently ignored
    /// here, where the library throws ListenerException.
    /// </summary>
    static void Remove(string eventType, Delegate handler)
    {
        List<Delegate> list;
        if (handler == null || !eventTable.TryGetValue(eventType, out list))
        {
            return;
        }
        int i = list.FindIndex(d => d.GetType() == handler.GetType());
        if (i < 0)
        {
            return;
        }
        Delegate rest = Delegate.Remove(list[i], handler);
        if (rest != null)
        {
            list[i] = rest;
        }
        else
        {
            list.RemoveAt(i);
            if (list.Count == 0)
            {
                eventTable.Remove(eventType);
            }
        }
    }

    // The combined delegate is immutable, so listeners added or removed during a broadcast take effect from the next one.
    static T Get<T>(string eventType) where T : Delegate
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            foreach (Delegate d in list)
            {
                if (d is T t)
                {
                    return t;
                }
            }
        }
        return null;
    }

    public static void AddListener(string eventType, Callback handler) => Add(eventType, handler);
    public static void AddListener<T>(string eventType, Callback<T> handler) => Add(eventType, handler);
    public static void AddListener<T, U>(string eventType, Callback<T, U> handler) => Add(eventType, handler);
    public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler) => Add(eventType, handler);

    public static void RemoveListener(string eventType, Callback handler) => Remove(eventType, handler);
    public static void RemoveListener<T>(string eventType, Callback<T> handler) => Remove(eventType, handler);
    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler) => Remove(eventType, handler);
    public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler) => Remove(eventType, handler);

    public static void Broadcast(string eventType) => Get<Callback>(eventType)?.Invoke();
    public static void Broadcast<T>(string eventType, T arg1) => Get<Callback<T>>(eventType)?.Invoke(arg1);
    public static void Broadcast<T, U>(string eventType, T arg1, U arg2) => Get<Callback<T, U>>(eventType)?.Invoke(arg1, arg2);
    public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3) => Get<Callback<T, U, V>>(eventType)?.Invoke(arg1, arg2, arg3);
}
