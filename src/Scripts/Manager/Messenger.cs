/*
 * A static event hub keyed by name. Each name holds one multicast Action: listeners are combined
 * when added and removed by delegate subtraction. DispatchEvent calls the handlers in the order
 * they were added.
 */
using System;
using System.Collections.Generic;

public static class Messenger
{
    private static readonly Dictionary<string, Action> s_Events = new Dictionary<string, Action>();

    public static void AddListener(string eventType, Action handler)
    {
        Action current;
        s_Events.TryGetValue(eventType, out current);
        // For the first listener, current is null, and null plus the handler is just the handler.
        // Adding the same handler twice makes it run twice.
        s_Events[eventType] = current + handler;
    }

    public static void RemoveListener(string eventType, Action handler)
    {
        Action current;
        if (!s_Events.TryGetValue(eventType, out current)) return;
        current -= handler;
        // Once the last handler is gone, the key is removed rather than kept with a null value.
        if (current == null) s_Events.Remove(eventType);
        else s_Events[eventType] = current;
    }

    public static void DispatchEvent(string eventType)
    {
        Action current;
        if (s_Events.TryGetValue(eventType, out current) && current != null) current();
    }
}
