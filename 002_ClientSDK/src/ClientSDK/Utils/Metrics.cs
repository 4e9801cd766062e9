/*
 * Buffers analytics events in a static list and uploads them as one JSON POST per flush. Track
 * copies the caller's properties and adds a creation timestamp, then queues the event only while
 * Enabled is true. Flush snapshots and empties the queue and returns MetricsCall.Execute as a
 * coroutine enumerator, and that enumerator must be iterated, for example by a Unity coroutine
 * runner, for anything to be sent. Execute groups the events by name into an EventMessage,
 * serializes it once, and repeats the POST until the service reports success or RETRIES attempts
 * are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ClientSDK.Utils
{
    public static class Metrics
    {
        /// <summary>
        /// Requests go to the built-in staging endpoint and verbose logging is off. Enabled and
        /// AppId keep their type defaults, so no event is recorded until Enabled is set.
        /// </summary>
        static Metrics()
        {
            APIUrl = DEFAULT_URL;
            VerboseLogging = false;
        }

        public static string APIUrl { get; set; }
        public static int AppId { get; set; }



        public static bool Enabled { get; set; }

        public static bool VerboseLogging { get; set; }

        /// <summary>
        /// This is the total number of POST attempts per flush, counting the first one.
        /// </summary>
        private static readonly int RETRIES = 3;
        private static readonly string DEFAULT_URL = "http://metrics-staging.example/v2/metrics";

        /// <summary>
        /// This is the shape of the service's JSON reply. Execute reads only Success, and a false
        /// or missing Success counts as a failed attempt.
        /// </summary>
        public class TrackResponse
        {
            public bool Success;
            public UnixTimestamp ServerTimestamp;
            public Payload Payload;
        }

        public class Payload
        {
            public bool Accepted;
        }
        public class TrackEvent
        {
            public TrackEvent(string eventName, Dictionary<string, object> properties)
            {
                EventName = eventName;
                Properties = properties;
            }

            public string EventName { get; private set; }
            public Dictionary<string, object> Properties { get; private set; }
        }

        private static List<TrackEvent> _events = new List<TrackEvent>();

        public static void Track(string eventName, Dictionary<string, object> eventProperties,
            DateTime creationDate, bool includePersistentProps = true)
        {
            // A new dictionary is built so that the added timestamp never changes the caller's
            // dictionary. The values are shared, not cloned, and a caller key named timestamp is
            // overwritten.
            var eventProp = new Dictionary<string, object>();

            // Copy all props into existing dictionary
            if (eventProperties != null)
                foreach (var kvp in eventProperties)
                    eventProp[kvp.Key] = kvp.Value;

            // Add all standard props
            eventProp["timestamp"] = creationDate.ToString("u");

            // Record event
            if (Enabled)
            {
                // The properties are built even when tracking is disabled, but the event is only
                // queued while Enabled is true. Events tracked while disabled are dropped, not
                // kept for later.
                var ev = new TrackEvent(eventName: eventName, properties: eventProp);
                _events.Add(ev);
            }
        }

        public static IEnumerator Flush()
        {
            // ToArray takes a snapshot before Clear, so events tracked while this upload runs go
            // to the next flush. The queue is emptied whatever the upload's outcome, so a batch
            // that fails is not sent again by a later Flush.
            var call = new MetricsCall(_events.ToArray());
            _events.Clear();

            return call.Execute();
        }

        public class MetricsCall
        {
            private TrackEvent[] _events;

            public MetricsCall(TrackEvent[] events)
            {
                this._events = events;
            }

            /// <summary>
            /// This runs as a coroutine. Each yield hands control back to the runner, which resumes
            /// it when the request finishes or the wait ends.
            /// </summary>
            public IEnumerator Execute()
            {
                // No events, short circuit
                if (_events.Length == 0)
                    yield break;

                // Create message to send to metrics service
                string json = null;
                try
                {
                    EventMessage msg = new EventMessage(Metrics.AppId, _events);
                    // The message is serialized once, before the retry loop, so every attempt
                    // sends the same body. If serialization throws, the batch is logged and
                    // abandoned without any request.
                    json = Json.GetJsonString(msg, prettyPrint: false, useTypeHint: false);
                    if (VerboseLogging)
                        Logger.LogWarning("Metrics json: " + json);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Unable to serialize metrics data: " + e.ToString());
                    yield break;
                }

                // Make metric service call
                for (int retryAttempt = 0; retryAttempt < RETRIES; ++retryAttempt)
                {
                    // Create RESTful call
                    var url = Metrics.APIUrl;
                    // The body and headers are rebuilt on each attempt from the same json string.
                    var data = Encoding.UTF8.GetBytes(json);
                    var headers = new Dictionary<string, string>();
                    headers.Add("Content-type", "application/json");

                    // Make http request
                    using (var www = new UnityEngine.WWW(url, data, headers))
                    {
                        // Yielding the WWW object suspends the coroutine until the request
                        // completes. A null or empty error afterwards means the transport
                        // succeeded.
                        yield return www;

                        if (string.IsNullOrEmpty(www.error))
                        {
                            var responseJson = www.text;
                            TrackResponse apiResponse = null;
                            try
                            {
                                // A body that fails to parse is treated like a null reply, so it
                                // goes to the failure branch instead of ending the coroutine.
                                apiResponse = Json.GetObjectFromJson<TrackResponse>(responseJson);
                            }
                            catch (Exception)
                            {
                            }
                            // Only a parsed reply with Success true stops the loop. HTTP errors,
                            // unparsable bodies and Success false all fall through to the delay
                            // below, which waits retryAttempt + 1 seconds (1, 2, then 3 s with 3
                            // retries), including after the last attempt.
                            if (apiResponse == null || apiResponse.Success == false)
                                Logger.LogWarning("Metrics service call failed");
                            else
                                break;

                        }
                        else
                        {
                            Logger.LogWarning("Error calling metrics service: " + www.error);
                        }
                    }

                    // Delay
                    yield return new UnityEngine.WaitForSeconds(retryAttempt + 1);
                }
            }
            /// <summary>
            /// This is the request body: AppId plus the events grouped by name. For example, two
            /// "click" events and one "open" event become {"click": [props, props], "open":
            /// [props]}.
            /// </summary>
            public class EventMessage
            {
                public EventMessage(int appId, TrackEvent[] events)
                {
                    AppId = appId;
                    Events = new Dictionary<string, List<Dictionary<string, object>>>();

                    foreach (var ev in events)
                    {
                        // Each name's list is created the first time that name appears, and events
                        // keep their queue order within each name.
                        if (Events.ContainsKey(ev.EventName) == false)
                            Events.Add(ev.EventName, new List<Dictionary<string, object>>());
                        Events[ev.EventName].Add(ev.Properties);
                    }
                }

                public int AppId { get; private set; }
                public Dictionary<string, List<Dictionary<string, object>>> Events { get; private set; }
            }
        }
    }
}
