/*
 * Sends the clients' API calls through one APIConnection and runs their callbacks from Update.
 * Each call goes out with Timeout, except a data file, which takes the timeout passed in. Every
 * send pushes back one shared hold time, and Update runs the finished calls' callbacks only once
 * real time reaches it. Config must be set first, since the calls and SetGlobalErrorCallback use
 * the connection it builds.
 */
using System;
using System.Collections.Generic;
using ClientSDK.Utils;
using UnityEngine;

namespace ClientSDK.Renrevel
{
    /// <summary>
    /// The API connection as a component: it owns an APIConnection built from Config, with
    /// LocalStorage as its cache, sends the clients' calls through it and runs the finished calls'
    /// callbacks each frame.
    /// </summary>
    public class WWWConnection<TServerMessage, TAccount> : MonoBehaviour
        where TServerMessage : class
        where TAccount : class
    {
        private APIConnection<TServerMessage, TAccount> _connection;
        /// <summary>
        /// Real time before which no callback runs; it is zero at start, so nothing is held before
        /// the first send. All calls share it: with CallDelay 2, a call at 10 s holds callbacks to
        /// 12 s, and a second call at 11 s moves the hold to 13 s for both.
        /// </summary>
        private float _callbacksHeldUntil;

        public WWWConnection()
        {
            Timeout = APIConnection<TServerMessage, TAccount>.DEFAULT_TIMEOUT;
        }

        /// <summary>
        /// Setting it builds a new APIConnection; set it before the clients make calls.
        /// </summary>
        public ServicesConfig Config
        {
            get { return _connection == null ? null : _connection.Config; }
            // Replaces the connection outright, and from then on Update processes only the new
            // one, not any calls still pending on the old one.
            set { _connection = new APIConnection<TServerMessage, TAccount>(value, LocalStorage.Instance); }
        }

        /// <summary>
        /// Milliseconds each attempt of a call may take.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Seconds that callbacks are held after a call is made, to act out a slow connection.
        /// </summary>
        public int CallDelay { get; set; }

        public void SetGlobalErrorCallback(APIConnection<TServerMessage, TAccount>.GlobalErrorCallback callback)
        {
            _connection.SetGlobalErrorCallback(callback);
        }

        private void Update()
        {
            // realtimeSinceStartup ignores Time.timeScale, so held callbacks still run while the
            // game is paused at time scale zero.
            if (_connection != null && Time.realtimeSinceStartup >= _callbacksHeldUntil)
            {
                _connection.ProcessPendingCallbacks();
            }
        }

        /// <summary>
        /// Every send method returns through here; a new one must do the same, or its callbacks
        /// would not be held.
        /// </summary>
        private IAsyncAPICall<TAccount, T> Sent<T>(IAsyncAPICall<TAccount, T> call)
        {
            // With CallDelay 0 the hold equals now, and because Update tests with >=, callbacks
            // are not held at all.
            _callbacksHeldUntil = Time.realtimeSinceStartup + CallDelay;
            return call;
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                Dictionary<string, string> parameters,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback = null)
               where T : class
        {
            // Timeout is read per call, so changing it affects only calls sent afterwards.
            return Sent(_connection.GetObject(action, parameters, sessionId, callback, errorCallback, internalCallback, Timeout));
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            // Passes null for the parameters.
            return GetObject(action, null, sessionId, callback, errorCallback, internalCallback);
        }

        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                string sessionId,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback = null)
               where T : class
        {
            return Sent(_connection.UploadObject(action, method, sessionId, objectToSend, callback, errorCallback, internalCallback, Timeout));
        }

        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            // Sends with a null session id.
            return UploadObject(action, method, null, objectToSend, callback, errorCallback, internalCallback);
        }

        internal IAsyncAPICall<TAccount, T> DeleteObject<T>(string action,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return Sent(_connection.DeleteObject(action, sessionId, callback, errorCallback, internalCallback, Timeout));
        }

        internal IAsyncAPICall<TAccount, JsonData> GetDataFile(string dataUrl,
                Action<JsonData> callback,
                Action<APIError> errorCallback,
                int timeout)
        {
            // Uses the timeout passed in, not Timeout.
            return Sent(_connection.GetDataFile(dataUrl, callback, errorCallback, timeout));
        }
    }
}
