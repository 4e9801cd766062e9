/*
 * Carries a typed game event with properties and passes it to every OnGameEvent subscriber.
 */
using System.Collections.Generic;

public class GameEvent
{
    public GameEventType Type { get; private set; }
    public Dictionary<string, object> Properties { get; private set; }

    public static event GameEventHandler OnGameEvent;

    public GameEvent(GameEventType type, Dictionary<string, object> properties = null)
    {
        Type = type;
        // A null argument becomes an empty dictionary, so Properties is never null.
        Properties = properties == null ? new Dictionary<string, object>() : properties;
    }

    public static void FireEvent(GameEvent e)
    {
        if (OnGameEvent != null)
        {
            OnGameEvent(e);
        }
    }
}
