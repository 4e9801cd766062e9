/*
 * Queues tracking events for the Mixpanel track endpoint and sends each batch as one
 * base64-encoded form POST. Track copies the caller's properties, adds a formatted timestamp, the
 * Unix epoch seconds and the configured Token, and queues the event only while Enabled is true.
 * Flush snapshots and clears the queue and returns MixPanelCall.Execute as a coroutine enumerator,
 * which must be iterated for anything to be sent. Execute makes a single attempt and puts the
 * whole batch into its FailedEvents when the request fails, the reply is empty or the service
 * status reports failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ClientSDK.Utils
{
    public static class MixPanel
    {
        /// <summary>
        /// The tracking service's address.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://api.mixpanel.com/";

        public static string Token { get; set; }
        public static bool TestMode { get; set; }



        public static bool Enabled { get; set; }
        public class TrackResponse
        {
            public int Status;
            public string Error;
        }

        public class TrackEvent
        {
            protected string _event;
            protected Dictionary<string, object> _properties;

            public TrackEvent(string eventName, Dictionary<string, object> properties)
            {
                _event = eventName;
                _properties = properties;
            }
        }

        private static List<TrackEvent> _events = new List<TrackEvent>();

        public static void Track(string eventName, Dictionary<string, object> eventProperties,
            DateTime creationDate, bool includeUserProps = true)
        {
            // A new dictionary is built so that the added keys never change the caller's
            // dictionary. Caller keys named timestamp, time or token are overwritten.
            var eventProp = new Dictionary<string, object>();

            // Copy all props into existing dictionary
            if (eventProperties != null)
                foreach (var kvp in eventProperties)
                    eventProp[kvp.Key] = kvp.Value;

            // Add all standard props
            eventProp["timestamp"] = creationDate.ToString("u");

            // Add Any Extra Props
            var timestamp = new UnixTimestamp(creationDate);
            // The time key holds whole epoch seconds as a string, truncated toward zero. For
            // example, a creation time 90.7 s after the epoch gives "90".
            eventProp["time"] = timestamp.EpochSeconds.ToString();
            // Token is read when Track is called, so changing it later leaves already queued
            // events unchanged.
            eventProp["token"] = Token;



            // Record event
            if (Enabled)
            {
                // Properties are built even when disabled, but only enabled calls queue the event.
                // Events tracked while disabled are lost.
                var ev = new TrackEvent(eventName: eventName, properties: eventProp);
                _events.Add(ev);
            }
        }

        public static IEnumerator Flush()
        {
            // Create call object
            var call = new MixPanelCall(_events.ToArray());
            // Because the queue is cleared right after the snapshot, a failed batch survives only
            // in that call's FailedEvents list.
            _events.Clear();

            // Queue Call
            return call.Execute();
        }

        /// <summary>
        /// Builds one log line from the event name plus the properties as compact JSON. A
        /// serialization failure is logged as an error instead of being thrown.
        /// </summary>
        private static void LogTrackEvent(string eventName, Dictionary<string, object> eventProperties)
        {
            var log = "MixPanel Track: " + eventName;
            try
            {
                if (eventProperties != null)
                    log += " " + Json.GetJsonString(eventProperties, prettyPrint: false, useTypeHint: false);
                Logger.Log(log);
            }
            catch (Exception err)
            {
                Logger.LogError("MixPanel: Unable to serialize event properties\n" + err);
            }
        }

        private class MixPanelCall : ClientSDK.Renrevel.IAsyncOp
        {
            private TrackEvent[] _events;

            public MixPanelCall(TrackEvent[] events)
            {
                // TestMode starts false here and is separate from the static MixPanel.TestMode.
                // Inside this class, the name refers to the instance property.
                FailedEvents = new List<TrackEvent>();
                TestMode = false;
                this._events = events;
            }

            public bool Done { get; private set; }
            public List<TrackEvent> FailedEvents { get; private set; }
            public bool TestMode { get; set; }

            // ----------------------------------------------------------------
            // Execute
            // ----------------------------------------------------------------
            public IEnumerator Execute()
            {
                // No events, short circuit
                if (_events.Length == 0)
                    yield break;
                // The batch is copied into a list so that the same collection is both serialized
                // and, on failure, added to FailedEvents.
                var eventBatch = new List<TrackEvent>(_events);

                // Create message to send to mixpanel
                string json = null;
                try
                {
                    // The JSON is logged as a warning on every upload, with no verbosity check.
                    json = Json.GetJsonString(eventBatch, prettyPrint: false, useTypeHint: false);
                    Logger.LogWarning("MixPanel json: " + json);
                }
                catch (Exception e)
                {
                    Logger.LogError("Unable to serialize MixPanel data: " + e.ToString());
                    yield break;
                }

                // Encode data to be base64
                var data = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                // Make url
                var url = BaseUrl + "track/?ip=1&verbose=1";
                // The URL becomes BaseUrl + "track/?ip=1&verbose=1", plus "&test=1" when this
                // call's TestMode is set, so BaseUrl needs its trailing slash. The body is the
                // form text data=<base64 of the UTF-8 JSON>.
                if (TestMode)
                    url += "&test=1";

                // Make http request
                using (var www = new UnityEngine.WWW(url, Encoding.UTF8.GetBytes("data=" + data)))
                {
                    // Suspends until the POST completes. This call makes exactly one attempt, with
                    // no retry or delay.
                    yield return www;

                    // check for errors
                    if (string.IsNullOrEmpty(www.error))
                    {
                        json = www.text;
                        // Parsing is not wrapped in a try here, so an exception from
                        // GetObjectFromJson propagates out of the enumerator's MoveNext.
                        var trackResponse = Json.GetObjectFromJson<TrackResponse>(json);
                        if (trackResponse == null)
                        {
                            Logger.LogError("MixPanel Response Is Empty");
                            FailedEvents.AddRange(eventBatch);
                        }
                        else
                        {
                            // Any nonzero Status counts as success. Status 0 logs the service's
                            // Error text and fails the whole batch.
                            if (trackResponse.Status == 0)
                            {
                                Logger.LogError("MixPanel Track Service Error: " + trackResponse.Error);
                                FailedEvents.AddRange(eventBatch);
                            }
                        }
                    }
                    else
                    {
                        Logger.LogError("MixPanel Track WWW Error: " + www.error);
                        // Each failure path adds the whole batch, so FailedEvents ends up with
                        // either none or all of the events.
                        FailedEvents.AddRange(eventBatch);
                    }
                }
            }
        }
    }
}
