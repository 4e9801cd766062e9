using System.Collections.Generic;

public partial class Analytics
{
    /// <summary>
    /// Builds the event from a copy of its properties with the tracking and device ids; with
    /// includeAllProps it also carries the persistent properties (app version, device, session, ...)
    /// and the player's lifetime stats. The event's own properties win over persistent ones.
    /// </summary>
    static TrackedEvent CreateTrackedEvent(string eventName, Dictionary<string, object> props, bool includeAllProps)
    {
        var eventProps = (props == null) ? new Dictionary<string, object>() : new Dictionary<string, object>(props);
        eventProps["tracking_id"] = _trackingId;
        eventProps["device_id"] = DeviceId;

        if (includeAllProps)
        {
            foreach (var prop in _persistentProps)
            {
                if (!eventProps.ContainsKey(prop.Key))
                {
                    eventProps[prop.Key] = prop.Value;
                }
            }
            AddLifetimeStats(eventProps);
        }

        return new TrackedEvent(eventName, eventProps);
    }
}
