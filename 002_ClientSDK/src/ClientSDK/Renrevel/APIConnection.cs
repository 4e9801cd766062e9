/*
 * Sends signed HTTP requests to a configured server API and delivers their results on the thread
 * that polls for them. GetObject, DeleteObject and UploadObject build a URL and signed headers;
 * each of these and GetDataFile creates a call object and queues it. Unless a cache answers it
 * first, the call runs its request, with retries, on a new thread. The owner must then poll
 * ProcessPendingCallbacks, which gives finished calls their server time, account and payload or
 * error callbacks, and keeps unfinished ones queued. Versioned GETs can be answered from an
 * APICache, and data files are checked against an MD5 hash carried in their URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
    /// <summary>
    /// Generic over the server message type and the account type found in each response envelope.
    /// Instances hold the queue of outstanding calls and the handlers that ProcessPendingCallbacks
    /// feeds. The queue is a plain Queue&lt;T&gt;, so creating calls and polling must not run
    /// concurrently.
    /// </summary>
    public class APIConnection<TServerMessage, TAccount>
        where TServerMessage: class
        where TAccount : class
    {
        /// <summary>
        /// Default request timeout in milliseconds, given to HttpWebRequest.Timeout. The read/write
        /// timeout is three times this, so 22500 ms by default.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 7500;

        /// <summary>
        /// Holds calls that are in flight, or finished but not yet dispatched. Only the
        /// request-creating methods and ProcessPendingCallbacks touch it; the worker threads never
        /// do.
        /// </summary>
        private Queue<AsyncCall> _activeCalls;
        /// <summary>
        /// Starts as a no-op so CheckAccount can invoke it before any handler is set.
        /// </summary>
        private System.Action<TAccount> _accountCallback = (obj) => {};
        private System.Action<DateTime> _serverTimeCallback = (dt) => {};
        /// <summary>
        /// The default never claims an error, so per-call error callbacks run until a real handler
        /// is set.
        /// </summary>
        private GlobalErrorCallback _globalErrorCallback = (error) => { return false; };
        protected APICache _cache;

        public APIConnection(ServicesConfig config, APICache cache)
        {
            Config = config;
            _cache = cache;
        
            _activeCalls = new Queue<AsyncCall>();
            // ServicePointManager is process-wide, so this validator applies to every
            // HttpWebRequest in the process, and each new connection instance reassigns it.
            ServicePointManager.ServerCertificateValidationCallback = Validator;
        }

        //-------------------------------------------------------
#region PUBLIC API
        
        public ServicesConfig Config { get; private set; }
        public APICache Cache { get { return _cache; } }
        
        /// <summary>
        /// Fallback session token for signing when a call's own sessionId argument is null or
        /// empty. It is read when the call is created, so changing it later does not affect calls
        /// already queued.
        /// </summary>
        public string SessionId;

        /// <summary>
        /// A null handler is tolerated because CheckAccount tests for null before invoking it.
        /// </summary>
        public void SetAccountUpdateHandler(System.Action<TAccount> accountCallback)
        {
            _accountCallback = accountCallback;
        }

        /// <summary>
        /// The callback must not be null: UpdateServerTime invokes it without a check, which would
        /// throw inside ProcessPendingCallbacks.
        /// </summary>
        public void SetServerTimeCallback(System.Action<DateTime> callback)
        {
            _serverTimeCallback = callback;
        }

        /// <summary>
        /// Sets the shared DateUtils.ServerTime before notifying, so the callback already sees the
        /// new value.
        /// </summary>
        protected void UpdateServerTime(DateTime dt)
        {
            DateUtils.ServerTime = dt;
            _serverTimeCallback(dt);
        }

        /// <summary>
        /// Each call copies this delegate when it is created, so a new handler only applies to
        /// calls made after it is set. Returning true from it stops the per-call error callback
        /// from running.
        /// </summary>
        public void SetGlobalErrorCallback(GlobalErrorCallback callback)
        {
            _globalErrorCallback = callback;
        }

        /// <summary>
        /// True after a pass of ProcessPendingCallbacks if any call left queued had already been
        /// retried at least once.
        /// </summary>
        public bool IsRetrying { get; private set; }
        /// <summary>
        /// Makes one pass over the queue. Every call is first marked untouched, then calls are
        /// dequeued until the front one has been seen in this pass. Finished, unhandled calls are
        /// dispatched and dropped; the rest are marked touched and re-queued, which is what ends
        /// the loop. Example: queue [A done, B pending] fires A's callbacks and re-queues B. B is
        /// then at the front and touched, so the pass stops with the queue [B]. Callbacks run on
        /// the thread that calls this method.
        /// </summary>
        public void ProcessPendingCallbacks()
        {
            foreach(var call in _activeCalls)
            {
                call.Touched = false;
            }

            IsRetrying = false;

            // Re-queued calls are touched, so reaching one at the front means every call has been
            // visited once. An empty queue also ends the pass.
            while(_activeCalls.Count > 0 && !_activeCalls.Peek().Touched)
            { 
                var call = _activeCalls.Dequeue();
                call.Touched = true;

                // The worker sets IsComplete in a finally block, so a call counts as finished
                // whether it succeeded, failed or gave up after its retries.
                if(call.IsComplete && !call.IsHandled)
                {
                    //Update the server time.
                    if(call.ServerTimestamp > DateTime.MinValue)
                    {
                        // ServerTimestamp stays DateTime.MinValue when no envelope was parsed, as
                        // for cache hits, downloads and failures without a body. Those calls never
                        // move the server clock.
                        UpdateServerTime(call.ServerTimestamp);
                    }

                    // The account handler runs before the call's own callbacks, so code in those
                    // callbacks sees the account update already delivered.
                    CheckAccount(call);

                    call.DoCallback();
                }
                else
                {
                    // The call is not finished yet: note whether it has retried, and keep it for a
                    // later pass.
                    IsRetrying = IsRetrying || call.Retries > 0;
                    _activeCalls.Enqueue(call);
                }
            }
        }

#endregion
        //-------------------------------------------------------
        internal class ChaosAPIResponse<TPayload>
        {
            /// <summary>
            /// Envelope that every API response body is deserialized into. Payload holds the typed
            /// result on success, or an APIError when the server answered with an error status.
            /// Messages and ServerTimestamp are copied onto the call, Account only on success, and
            /// VersionedObjects goes to the internal callback.
            /// </summary>
            public bool Success;
            public TServerMessage[] Messages;
            public UnixTimestamp ServerTimestamp;
            public string Version;
            public Dictionary<string, int> VersionedObjects;
            public TPayload Payload = default(TPayload);
            public TAccount Account;
        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature. Sender, certificate and chain
        /// are ignored; the server certificate is accepted only when the platform reported no SSL
        /// policy errors.
        /// </summary>
        private static bool Validator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Forwards an account parsed from the response, if there is one, to the account handler.
        /// </summary>
        private void CheckAccount(AsyncCall call)
        {
            if (call.Account != null && _accountCallback != null)
                _accountCallback(call.Account);
        }

        /// <summary>
        /// Convenience overloads. Each forwards to the eight-argument virtual GetObject, passing a
        /// null versionId (no caching) and null parameters or sessionId where they are omitted. The
        /// timeout is DEFAULT_TIMEOUT unless one is given.
        /// </summary>
        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                Dictionary<string, string> parameters,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return GetObject<T>(null, action, parameters, sessionId, callback, errorCallback, internalCallback, DEFAULT_TIMEOUT);
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                Dictionary<string, string> parameters,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout)
               where T : class
        {
            return GetObject<T>(null, action, parameters, sessionId, callback, errorCallback, internalCallback, timeout);
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string versionId, string action,
                Dictionary<string, string> parameters,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return GetObject<T>(versionId, action, parameters, sessionId, callback, errorCallback, internalCallback, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Builds the query URL, signs the path with the HTTP method and session, starts the call
        /// and queues it. The returned object lets the caller poll Done, HasError and Response, but
        /// its callbacks fire only from ProcessPendingCallbacks.
        /// </summary>
        internal virtual IAsyncAPICall<TAccount, T> GetObject<T>(string versionId, string action,
                Dictionary<string, string> parameters,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout)
               where T : class
        {
            var relativeUrl = BuildRelativeUrl(action, parameters);
            // The signed string is '/' plus the path and query, without the server part of the
            // URL.
            var headers = BuildRequestSignatureHeaders("/" + relativeUrl, "GET", sessionId);
            var userAgent = BuildUserAgentString();
            var url = Config.ServerUrl + relativeUrl;

            GetCall<T> call = null;
            // A versionId selects the caching call, which may be answered from _cache when the
            // stored version id matches. Without one, every GET goes to the network.
            if (versionId == null)
            {
                call = new GetCall<T>(url, headers, userAgent, callback, timeout);
            }
            else
            {
                call = new CachingGetCall<T>(_cache, versionId, url, headers, userAgent, callback, timeout);
            }

            call.UseCompression = Config.UseCompression;
            call.InternalCallback = internalCallback;
            call.ErrorCallback = errorCallback;
            // Copied now, so later SetGlobalErrorCallback calls do not reach this call.
            call.GlobalErrorCallback = _globalErrorCallback;
            // Go runs before the call is queued. This is fine because dispatch only happens in
            // ProcessPendingCallbacks, and a cache hit completes inside Go itself.
            call.Go();

            _activeCalls.Enqueue(call);
            return call;
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                Dictionary<string, string> parameters,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return GetObject(action, parameters, null, callback, errorCallback, internalCallback);
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return GetObject(action, null, null, callback, errorCallback, internalCallback);
        }

        internal IAsyncAPICall<TAccount, T> GetObject<T>(string action,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback)
               where T : class
        {
            return GetObject(action, null, sessionId, callback, errorCallback, internalCallback);
        }

        /// <summary>
        /// DELETE takes no query parameters: the URL is just ApiPath plus action. Otherwise it
        /// follows the same build, sign, start and queue steps as GetObject.
        /// </summary>
        internal IAsyncAPICall<TAccount, T> DeleteObject<T>(string action,
                string sessionId,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout
            ) where T : class
        {
            var relativeUrl = BuildRelativeUrl(action);
            var headers = BuildRequestSignatureHeaders("/" + relativeUrl, "DELETE", sessionId);
            var userAgent = BuildUserAgentString();
            var url = Config.ServerUrl + relativeUrl;

            var call = new DeleteCall<T>(url, headers, userAgent, callback, timeout);
            call.UseCompression = Config.UseCompression;
            call.InternalCallback = internalCallback;
            call.ErrorCallback = errorCallback;
            call.GlobalErrorCallback = _globalErrorCallback;
            call.Go();

            _activeCalls.Enqueue(call);
            return call;
        }

        internal IAsyncAPICall<TAccount, T> DeleteObject<T>(string action,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback
            ) where T : class
        {
            return DeleteObject(action, null, callback, errorCallback, internalCallback, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Sends objectToSend as a JSON body. The method string is used both in the signature and
        /// as the request method.
        /// </summary>
        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                Dictionary<string, string> parameters,
                string method,
                string sessionId,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout
            ) where T : class
        {
            var relativeUrl = BuildRelativeUrl(action, parameters);
            var headers = BuildRequestSignatureHeaders("/" + relativeUrl, method, sessionId);
            var userAgent = BuildUserAgentString();
            var url = Config.ServerUrl + relativeUrl;
            // Serialized once here; every retry resends this same string.
            var data = Json.GetJsonString(objectToSend, false, true);

            var call = new UploadCall<T>(url, headers, userAgent, method, data, callback, timeout);
            call.UseCompression = Config.UseCompression;
            call.InternalCallback = internalCallback;
            call.ErrorCallback = errorCallback;
            call.GlobalErrorCallback = _globalErrorCallback;
            call.Go();

            _activeCalls.Enqueue(call);
            return call;
        }


        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout
            ) where T : class
        {
            return UploadObject(action, null, method, null, objectToSend, callback, errorCallback, internalCallback, timeout);
        }

        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback) where T : class
        {
            return UploadObject(action, null, method, null, objectToSend, callback, errorCallback, internalCallback, DEFAULT_TIMEOUT);
        }

        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                string sessionId,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback
            ) where T : class
        {
            return UploadObject(action, null, method, sessionId, objectToSend, callback, errorCallback, internalCallback, DEFAULT_TIMEOUT);
        }

        internal IAsyncAPICall<TAccount, T> UploadObject<T>(string action,
                string method,
                string sessionId,
                object objectToSend,
                Action<T> callback,
                Action<APIError> errorCallback,
                Action<T, Dictionary<string, int>> internalCallback,
                int timeout
            ) where T : class
        {
            return UploadObject(action, null, method, sessionId, objectToSend, callback, errorCallback, internalCallback, timeout);
        }
        
        /// <summary>
        /// Fetches a data file from an absolute URL, not one under Config.ServerUrl, with no
        /// signature headers or user agent. The URL must carry the content's MD5 hash before the
        /// extension, which DownloadCall checks. No global error callback is attached, so failures
        /// reach only errorCallback.
        /// </summary>
        internal IAsyncAPICall<TAccount, JsonData> GetDataFile(string dataUrl,
            Action<JsonData> callback,
            Action<APIError> errorCallback,
            int timeout)
        {
            var call = new DownloadCall(dataUrl, callback, errorCallback, timeout);
            call.UseCompression = false;
            call.Go();

            _activeCalls.Enqueue(call);
            return call;
        }

        /// <summary>
        /// The relative URL is Config.ApiPath followed directly by action, with no separator added.
        /// </summary>
        private string BuildRelativeUrl(string action)
        {
            return string.Format("{0}{1}", Config.ApiPath, action);
        }

        /// <summary>
        /// Keys are sorted so the same parameters always give the same URL, and so the same
        /// signature and cache key. Example: action 'items' with {b:'x y', a:'1'} gives ApiPath +
        /// 'items?a=1&amp;b=x%20y'.
        /// </summary>
        private string BuildRelativeUrl(string action, Dictionary<string, string> parameters)
        {
            var result = BuildRelativeUrl(action);
            if (parameters != null && parameters.Count > 0)
            {
                result += "?";
                var keys = new List<string>(parameters.Keys);
                keys.Sort();
                for (int i = 0; i < keys.Count; i++)
                {
                    // Null values are dropped entirely rather than sent as empty.
                    if (parameters[keys[i]] == null)
                        continue;
                    result = result + keys[i] + "=" + Uri.EscapeDataString(parameters[keys[i]]) + "&";
                }
                // Removes the trailing '&'. If every value was null, the '?' is the last character
                // and is removed instead, so the URL has no query at all.
                result = result.Substring(0, result.Length-1);
            }

            return result;
        }

        /// <summary>
        /// Joins the app id, build id, app name and platform from Config with colons. GetDataFile
        /// downloads do not send it.
        /// </summary>
        private string BuildUserAgentString()
        {
            return String.Concat(Config.AppId, ":", Config.AppBuildId, ":", Config.AppName, ":", Config.Platform);
        }

        /// <summary>
        /// Returns header lines in 'name:value' form for AddHeaders: app id, Unix timestamp, an
        /// optional session token, and an Authorization line carrying an HMAC-SHA256 of a canonical
        /// string. The headers are built once per call, so retries resend the same timestamp and
        /// signature.
        /// </summary>
        private List<string> BuildRequestSignatureHeaders(string relativeUrl, string method, string sessionId)
        {
            var result = new List<string>();
            // Whole seconds since the Unix epoch in UTC; the int cast drops the fraction.
            var time = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            var accessId = "x-chaos-app-id:" + Config.AppId;
            var timestamp = "x-chaos-timestamp:" + time;
            var token = string.Empty; 
            // The sessionId argument wins when it is non-empty; otherwise the SessionId field is
            // used when it is non-null. With neither, no token header is sent and the token line
            // is left out of the signed string.
            if(!string.IsNullOrEmpty(sessionId))
            {
                token = "x-chaos-token:" + sessionId;
            }
            else if(SessionId != null)
            {
                token = "x-chaos-token:" + SessionId;
            }

            result.Add(accessId);
            result.Add(timestamp);
            if(!string.IsNullOrEmpty(token))
            {
                result.Add(token);
            }

            // The canonical string is the method, the raw time, the app-id and timestamp header
            // lines, the token line if present, and the path. They are joined by newlines, with no
            // newline after the path. Any change to these pieces or their order changes the hash.
            var canonicalData = method + "\n" + time + "\n" + accessId + "\n" + timestamp + "\n";

            if (!string.IsNullOrEmpty(token))
            {
                canonicalData = canonicalData + token + "\n";
            }

            canonicalData = canonicalData + relativeUrl;

            var enc = new UTF8Encoding();

            var encodedDataBytes = enc.GetBytes(canonicalData);
            var encodedSecretBytes = enc.GetBytes(Config.SecretId);
            // The key is the UTF-8 bytes of Config.SecretId. The 32-byte digest is Base64-encoded
            // into 44 characters.
            var hmac = new HMACSHA256(encodedSecretBytes);
            byte[] hashcode = hmac.ComputeHash(encodedDataBytes);
            string hash = Convert.ToBase64String(hashcode);

            // The Authorization value is the fixed scheme word, Config.AccessId, a colon and the
            // hash; the secret itself is never sent.
            result.Add("Authorization:CHAOS " + Config.AccessId + ":" + hash);
            return result;
        }

        //-------------------------------------------------------
        internal abstract class AsyncCall
        {
            /// <summary>
            /// Base of every queued request. It holds the URL, prebuilt headers, timeout and retry
            /// counters, the result fields written by the worker thread, and the error dispatch
            /// used by ProcessPendingCallbacks. Subclasses supply Begin, which runs on the worker
            /// thread, and DoCallbackInternal for the success path.
            /// </summary>
            public Action<APIError> ErrorCallback;
            public GlobalErrorCallback GlobalErrorCallback;

            /// <summary>
            /// Set in Go and reset by GetResponseObject. GetResponseJson logs the time elapsed
            /// since whichever of them set it last.
            /// </summary>
            protected DateTime _startTime;
            protected string _method = "GET";
            protected string _userAgent;
            protected abstract void DoCallbackInternal();
            protected abstract void Begin();

            /// <summary>
            /// Set by the worker's finally block, or directly by a cache hit.
            /// ProcessPendingCallbacks dispatches a call only once this is true.
            /// </summary>
            public bool IsComplete { get; protected set; }

            public AsyncCall(string url, List<string> headers, string userAgent, int timeout)
            {
                Url = url;
                Headers = headers;
                _userAgent = userAgent;
                Timeout = timeout;
                // Two retries means up to three attempts per call.
                MaxRetries = 2;
                UseCompression = false;
            }

            public TServerMessage[] Messages { get; protected set; }

            public TAccount Account { get; protected set; }

            public DateTime ServerTimestamp { get; protected set; }

            public bool UseCompression { get; set; }

            /// <summary>
            /// Starts Begin on a new thread for each call and returns at once. A new Thread is a
            /// foreground thread by default, so it can keep the process alive until its attempts
            /// end.
            /// </summary>
            public virtual void Go()
            {
                _startTime = DateTime.Now;
                var t = new Thread(Begin);
                t.Start();
            }

            /// <summary>
            /// Marks the call handled before dispatching, so Done turns true even if a callback
            /// throws. Success and failure are exclusive: a call with Error set never reaches
            /// DoCallbackInternal.
            /// </summary>
            public virtual void DoCallback()
            {
                IsHandled = true;

                if (Error == null)
                {
                    DoCallbackInternal();
                }
                else
                {
                    HandleErrorInternal();
                }
            }

            /// <summary>
            /// Logs the error, then offers it to the global handler first. The call's own
            /// ErrorCallback runs only when that handler is absent or returns false.
            /// </summary>
            protected void HandleErrorInternal()
            {
                Logger.LogError(string.Format("API ERROR: {0} {1}\nError={2}", (int)Error.StatusCode, Error.StatusDescription, Error.Message));

                if (GlobalErrorCallback != null && GlobalErrorCallback(Error))
                    return;

                if (ErrorCallback != null)
                    ErrorCallback(Error);
            }

            public bool IsHandled { get; private set; }
            /// <summary>
            /// Done means the callbacks were dispatched, not just that the network work finished;
            /// IsComplete reports the latter.
            /// </summary>
            public bool Done { get { return IsHandled; } }

            public int Timeout { get; set; }

            public string Url { get; private set; }

            public List<string> Headers { get; private set; }

            public int MaxRetries { get; set; }
            /// <summary>
            /// Attempt counter of the Begin loop. After a call gives up it equals MaxRetries + 1,
            /// which is 3 by default.
            /// </summary>
            public int Retries { get; protected set; }

            /// <summary>
            /// Per-pass marker used only by ProcessPendingCallbacks, to stop after visiting each
            /// queued call once.
            /// </summary>
            public bool Touched { get; set; }

            public bool HasError { get { return Error != null; } }
            public APIError Error { get; protected set; }
            #region
            /// <summary>
            /// Reads the whole body as text and logs the method, final URI, elapsed milliseconds
            /// and the body. CachingGetCall overrides this to keep the raw text for the cache.
            /// </summary>
            protected virtual string GetResponseJson(HttpWebResponse response)
            {
                string json = null;

                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    json = reader.ReadToEnd();
                }


                var reqEndTime = DateTime.Now;
                var reqDuration = (int)reqEndTime.Subtract(_startTime).TotalMilliseconds;
                Logger.Log(string.Format("\r\n{0} {1} {2}ms\r\n\r\n{3}", _method, response.ResponseUri, reqDuration, json));

                return json;
            }

            /// <summary>
            /// Deserializes with the Json utility and logs how long it took. A null or empty body
            /// gives null without calling the parser, and callers treat that as 'Response was
            /// empty'.
            /// </summary>
            protected T GetResponseObject<T>(string json) where T : class
            {

                _startTime = DateTime.Now; 
                var responseObject = string.IsNullOrEmpty(json) ? null : Json.GetObjectFromJson<T>(json);
              
                var deserializeDuration = (int)DateTime.Now.Subtract(_startTime).TotalMilliseconds;
                Logger.Log(string.Format("\r\nDeserialize {0} {1}ms", typeof(T).Name, deserializeDuration));

                return responseObject;
            }
            #endregion
            /// <summary>
            /// Each header string is 'name:value', which WebHeaderCollection.Add(string) splits at
            /// the colon.
            /// </summary>
            protected void AddHeaders(HttpWebRequest request)
            {
                request.UserAgent = _userAgent;
                
                foreach (var header in Headers)
                {
                    request.Headers.Add(header);
                }
            }
        }
        //-------------------------------------------------------
        internal abstract class AsyncCall<TPayload> : AsyncCall, IAsyncOp, IAsyncAPICall<TAccount, TPayload>
            where TPayload : class
        {
            /// <summary>
            /// Typed layer shared by GET, DELETE, upload and download calls. It stores the payload
            /// and versions from the envelope, exposes them through IAsyncAPICall, and defines the
            /// retry decision used by the request loops. HasResponse can be false even on success
            /// if the envelope had no payload.
            /// </summary>
            public bool HasResponse { get { return _payload != null; } }
            /// <summary>
            /// Reading Response on a failed call throws APIException wrapping the error, so check
            /// HasError first.
            /// </summary>
            public TPayload Response { get { if (Error != null) { throw new APIException(Error); } return _payload; } }

            /// <summary>
            /// Explicit interface members forward to the base-class members, so the interface and
            /// the class report the same state.
            /// </summary>
            bool IAsyncAPICall<TAccount, TPayload>.HasError { get { return this.HasError; } }
            APIError IAsyncAPICall<TAccount, TPayload>.Error { get { return this.Error; } }
            TAccount IAsyncAPICall<TAccount, TPayload>.Account { get { return this.Account; } }
            bool IAsyncOp.Done { get { return this.Done; } }

            internal Action<TPayload> Callback { get; set; }
            internal Action<TPayload, Dictionary<string, int>> InternalCallback { get; set; }

            protected TPayload _payload;
            protected Dictionary<string, int> _versions;
            /// <summary>
            /// Each call has its own Random for the 100 to 499 ms pause before a retry.
            /// </summary>
            protected Random _random = new Random();
            public AsyncCall(string url, List<string> headers, string userAgent, int timeout)
                : base(url, headers, userAgent, timeout)
            {
            }

            /// <summary>
            /// Runs one attempt and decides whether the outcome is final. Every path sets either
            /// the result fields or Error. It returns false only for gateway, unavailable and
            /// timeout HTTP statuses or listed transport failures, so that Begin retries. Anything
            /// else is final, including a 404 or an unparseable body. Example: a 503 raises a
            /// WebException with a response, its status is recorded, and false is returned.
            /// </summary>
            protected bool ProcessRequest(HttpWebRequest request)
            {
                var responseStatus = HttpStatusCode.OK;
                var webExceptionStatus = WebExceptionStatus.Success;
                // Clears the previous attempt's error, so a retry that succeeds ends with no
                // error.
                Error = null;

                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        try
                        {
                            responseStatus = response.StatusCode;
                            var json = GetResponseJson(response);
                            var responseObject = GetResponseObject<ChaosAPIResponse<TPayload>>(json);

                            // A 2xx status with an empty body is treated as an error. Its status
                            // is not in the retry list, so the error is final.
                            if (responseObject != null)
                            {
                                _payload = responseObject.Payload;
                                _versions = responseObject.VersionedObjects;
                                Account = responseObject.Account;
                                Messages = responseObject.Messages;
                                ServerTimestamp = responseObject.ServerTimestamp.DateTime;
                            }
                            else
                            {
                                Error = new APIError(Url);
                                Error.Message = "Response was empty";

                                Error.StatusCode = response.StatusCode;
                                Error.StatusDescription = response.StatusDescription;
                            }
                        }
                        catch (Exception e)
                        {
                            Error = new APIError(Url);
                            Error.Message = "Error while reading response:\n" + e.ToString();

                            Error.StatusCode = response.StatusCode;
                            Error.StatusDescription = response.StatusDescription;
                        }
                    }
                }
                catch (WebException e)
                {
                    // HttpWebRequest reports non-2xx responses as a WebException with a Response.
                    // The body is parsed as an envelope whose Payload is the server's APIError.
                    webExceptionStatus = e.Status;
                    if (e.Response != null)
                    {
                        using (var response = (HttpWebResponse)e.Response)
                        {
                            try
                            {
                                responseStatus = response.StatusCode;
                                var json = GetResponseJson(response);
                                var responseObject = GetResponseObject<ChaosAPIResponse<APIError>>(json);

                                if (responseObject != null)
                                {
                                    // If the server sent no error payload, a bare APIError for
                                    // this URL is used, so Error is never null on this path.
                                    Error = responseObject.Payload ?? new APIError(Url);
                                    Messages = responseObject.Messages;
                                    ServerTimestamp = responseObject.ServerTimestamp.DateTime;
                                }
                                else
                                {
                                    Error = new APIError(Url);
                                    Error.Message = "Response was empty";
                                }
                            }
                            catch (Exception ex)
                            {
                                Error = new APIError(Url);
                                Error.Message = "Error while reading response:\n" + ex.ToString();
                            }
                            finally
                            {
                                // Runs on every branch above, stamping the real HTTP status onto
                                // whichever Error was set.
                                Error.StatusCode = response.StatusCode;
                                Error.StatusDescription = response.StatusDescription;
                            }
                        }
                    }
                    else
                    {
                        // No response arrived at all, as with DNS, connect or timeout failures.
                        // The transport status text becomes the description, and responseStatus
                        // stays OK, so only the second switch decides.
                        Error = new APIError(Url);
                        Error.Message = "WebException:\n" + e.ToString();
                        Error.StatusDescription = e.Status.ToString();
                    }
                }
                catch (Exception e)
                {
                    // Any other failure leaves both status variables at their success values, so
                    // it is never retried.
                    Error = new APIError(Url);
                    Error.Message = "Unexpected network exception:\n" + e.ToString();
                }




                // Server-side transient statuses. The body already parsed into Error is kept in
                // case this was the last attempt.
                switch (responseStatus)
                {
                    // Let the async retry
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                    case HttpStatusCode.RequestTimeout:
                        return false;
                }

                // Transport failures that a new attempt might fix. Other statuses fall through as
                // final, such as ProtocolError for HTTP error replies not matched above.
                switch (webExceptionStatus)
                {
                    // Let the async retry
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.RequestCanceled:
                    case WebExceptionStatus.SecureChannelFailure:
                    case WebExceptionStatus.ServerProtocolViolation:
                    case WebExceptionStatus.RequestProhibitedByProxy:
                    case WebExceptionStatus.Timeout:
                        return false;
                }

                
                // Final outcome: either success, or an error that a retry is not expected to
                // change.
                return true;
            }

            /// <summary>
            /// The internal callback runs first with the payload and the versions dictionary, then
            /// the public callback gets the payload alone. Either may be null.
            /// </summary>
            protected override void DoCallbackInternal()
            {
                if (InternalCallback != null)
                {
                    InternalCallback(_payload, _versions);
                }

                if (Callback != null)
                {
                    Callback(_payload);
                }
            }
        }

        /// <summary>
        /// Fetches a plain JSON file and wraps it in JsonData instead of parsing an envelope. The
        /// expected MD5 is taken from the URL. The retry rules match ProcessRequest, except that
        /// UnknownError is also retried.
        /// </summary>
        internal class DownloadCall : AsyncCall<JsonData>
        {
            internal string Md5Hash;
            public DownloadCall(string url,
                Action<JsonData> callback,
                Action<APIError> errorCallback,
                int timeout)
                : base(url, new List<string>(), null, timeout)
            {
                Callback = callback;
                ErrorCallback = errorCallback;

                // The hash sits between the last two dots. Example: '.../items.abc.json' puts
                // period1 before 'json', gives stripJsonUrl '.../items.abc', puts period2 before
                // 'abc', and sets Md5Hash to 'abc'. A URL with no dot makes Substring throw here,
                // in the constructor.
                var period1 = url.LastIndexOf('.'); //Before the .json
                var stripJsonUrl = url.Substring(0, period1);
                var period2 = stripJsonUrl.LastIndexOf('.'); //Before the md5
                Md5Hash = url.Substring(period2+1, period1 - period2 - 1);
            }

            /// <summary>
            /// Same attempt loop as GetCall.Begin, but it calls ProcessDownloadRequest. AddHeaders
            /// adds nothing here beyond the null user agent.
            /// </summary>
            protected override void Begin()
            {
                try
                {
                    Retries = 0;
                    // Runs at most MaxRetries + 1 attempts. With the default of 2 that means
                    // attempts at Retries 0, 1 and 2, with a random sleep only after the first
                    // two.
                    while (Retries <= MaxRetries)
                    {
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                        AddHeaders(request);
                        request.ReadWriteTimeout = 3 * Timeout;
                        request.Timeout = Timeout;
                        Logger.Log(string.Format("\r\nHTTP {0} {1}", _method, Url));

                        // true means the result is final, success or not; Error tells which.
                        if (ProcessDownloadRequest(request))
                        {
                            return;
                        }
                        else if (Retries < MaxRetries)
                        {
                            //Sleep before retry
                            Thread.Sleep(_random.Next(100, 500));
                            if(Error != null)
                                Logger.LogWarning("Retry:\n" + Error.ToString());
                        }

                        Retries++;
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside the per-attempt handling, such as a malformed Url
                    // making new Uri throw. These end the call without a retry.
                    Error = new APIError(Url);
                    Error.Message = "Unknown error: " + e.ToString();
                    return;
                }
                finally
                {
                    // Marks the call finished whichever way Begin exits, so
                    // ProcessPendingCallbacks will dispatch it.
                    IsComplete = true;
                }
            }

            /// <summary>
            /// Like ProcessRequest, but for raw files. A successful body is checked against
            /// Md5Hash, and an HTTP error response only contributes its status, because its body is
            /// not read.
            /// </summary>
            protected bool ProcessDownloadRequest(HttpWebRequest request)
            {
                var responseStatus = HttpStatusCode.OK;
                var webExceptionStatus = WebExceptionStatus.Success;
                Error = null;
                
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        try
                        {
                            responseStatus = response.StatusCode;
                            var json = GetResponseJson(response);
                            // A checksum mismatch keeps the OK status, so it is final and not
                            // retried.
                            if (!ValidateChecksum(json))
                            {
                                Error = new APIError(Url);
                                Error.Message = "Checksum mismatch";
                            }
                            else
                            {
                                _payload = new JsonData(json);
                            }
                        }
                        catch (Exception e)
                        {
                            Error = new APIError(Url);
                            Error.Message = "Error while reading response:\n" + e.ToString();

                            Error.StatusCode = response.StatusCode;
                            Error.StatusDescription = response.StatusDescription;
                        }
                    }
                }
                catch (WebException e)
                {
                    webExceptionStatus = e.Status;
                    if (e.Response != null)
                    {
                        using (var response = (HttpWebResponse)e.Response)
                        {
                            try
                            {
                                responseStatus = response.StatusCode;
                                Error = new APIError(Url);
                            }
                            catch (Exception ex)
                            {
                                Error = new APIError(Url);
                                Error.Message = "Error while reading response:\n" + ex.ToString();
                            }
                            finally
                            {
                                Error.StatusCode = response.StatusCode;
                                Error.StatusDescription = response.StatusDescription;
                            }
                        }
                    }
                    else
                    {
                        Error = new APIError(Url);
                        Error.Message = "WebException:\n" + e.ToString();
                        Error.StatusDescription = e.Status.ToString();
                    }
                }
                catch (Exception e)
                {
                    Error = new APIError(Url);
                    Error.Message = "Unexpected network exception:\n" + e.ToString();
                }

                switch (responseStatus)
                {
                    // Let the async retry
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                    case HttpStatusCode.RequestTimeout:
                        return false;
                }

                switch (webExceptionStatus)
                {
                    // Let the async retry
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.RequestCanceled:
                    case WebExceptionStatus.SecureChannelFailure:
                    case WebExceptionStatus.ServerProtocolViolation:
                    case WebExceptionStatus.RequestProhibitedByProxy:
                    case WebExceptionStatus.Timeout:
                    case WebExceptionStatus.SendFailure:
                    // UnknownError is retried here but not in ProcessRequest.
                    case WebExceptionStatus.UnknownError:
                        return false;
                }


                return true;
            }

            /// <summary>
            /// Hashes the UTF-8 bytes of the decoded body and formats them as lowercase hex with no
            /// separators. The comparison is case-sensitive, so the hash in the URL must be
            /// lowercase.
            /// </summary>
            protected bool ValidateChecksum(string json)
            {
                var md5 = MD5.Create();
                var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(json));
                var hash = System.BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
                return hash == Md5Hash;
            }
        }
        //-------------------------------------------------------
        internal class GetCall<T> : AsyncCall<T> where T : class
        {
            /// <summary>
            /// GET request using the call's prebuilt headers; the callback is stored for
            /// DoCallbackInternal.
            /// </summary>
            public GetCall(string url, List<string> headers, string userAgent, Action<T> callback,
                int timeout)
                : base(url, headers, userAgent, timeout)
            {
                Callback = callback;
            }
            
            /// <summary>
            /// Each pass builds a fresh HttpWebRequest, because one cannot be reused after
            /// GetResponse. The loop stops on the first final result from ProcessRequest. After the
            /// last retryable failure it simply ends, leaving that failure in Error.
            /// </summary>
            protected override void Begin()
            {
                try
                {
                    Retries = 0;
                    while (Retries <= MaxRetries)
                    {
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                        AddHeaders(request);
                        // Timeout covers getting the response, and ReadWriteTimeout, three times
                        // longer, bounds reading the body stream.
                        request.ReadWriteTimeout = 3 * Timeout;
                        request.Timeout = Timeout;
                        Logger.Log(string.Format("\r\nHTTP {0} {1}", _method, Url));

                        if (ProcessRequest(request))
                        {
                            return;
                        }
                        else if (Retries < MaxRetries)
                        {
                            //Sleep before retry
                            Thread.Sleep(_random.Next(100, 500));
                            if(Error != null)
                                Logger.LogWarning("Retry:\n" + Error.ToString());
                        }

                        Retries++;
                    }
                }
                catch (Exception e)
                {
                    Error = new APIError(Url);
                    Error.Message = "Unknown error: " + e.ToString();
                    return;
                }
                finally
                {
                    IsComplete = true;
                }
            }

           
        }
        //-------------------------------------------------------
        internal class CachingGetCall<T> : GetCall<T> where T : class
        {
            /// <summary>
            /// Adds a cache layer keyed by URL that stores a version id and the raw response JSON.
            /// A matching version id lets Go complete from the cache without a request. After any
            /// successful dispatch, the current JSON is stored under the requested version id.
            /// </summary>
            protected APICache _cache;
            protected string _versionId;
            protected string _versionIdCacheKey;
            protected string _dataCacheKey;

            public CachingGetCall(APICache cache, string versionId, string url, List<string> headers, string userAgent, Action<T> callback,
                int timeout)
                : base(url, headers, userAgent, callback, timeout)
            {
                _cache = cache;
                _versionId = versionId;
                // Base64 of the full URL, including its sorted query, turns the URL into a key
                // string. The two keys differ only in their suffix.
                var safeUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(Url));
                _versionIdCacheKey = "APICache." + safeUrl + ".VersionId";
                _dataCacheKey = "APICache." + safeUrl + ".Data";
            }

            protected string _responseJson;
            /// <summary>
            /// Keeps the raw body so UpdateCache stores exactly the text the server sent.
            /// </summary>
            protected override string GetResponseJson(HttpWebResponse response)
            {
                _responseJson = base.GetResponseJson(response);
                return _responseJson;
            }

            /// <summary>
            /// Checks the cache before starting any thread. On a hit the call completes
            /// synchronously and never touches the network. On a miss, a failed parse or a null
            /// result it falls back to base.Go.
            /// </summary>
            public override void Go()
            {
                // A hit needs both keys present and the stored version id equal to the requested
                // one; any other version id forces a network fetch.
                if(_versionId != null && _cache != null && _cache.HasKey(_versionIdCacheKey) && _cache.LoadString(_versionIdCacheKey, null) == _versionId && _cache.HasKey(_dataCacheKey))
                {
                    //Cache hit.  Get the response from the cache
                    
                    _responseJson = _cache.LoadString(_dataCacheKey, null);

                    if (_responseJson != null)
                    {
                        try
                        {
                            var responseObject = GetResponseObject<ChaosAPIResponse<T>>(_responseJson);
                            if (responseObject != null)
                            {
                                Logger.Log("API Cache Hit: " + _versionId);
                                _payload = responseObject.Payload;
                                _versions = responseObject.VersionedObjects;
                                // Cache hits set only the payload and versions. Account, Messages
                                // and ServerTimestamp stay at their defaults, so
                                // ProcessPendingCallbacks skips the account and server-time
                                // updates for them.
                                IsComplete = true;
                                return;
                            }
                        }
                        catch( Exception e )
                        {
                            Logger.LogError("Error while deserializing data from API Cache for url: [" + Url + "]\n" + e.ToString());
                            // A cached body that fails to deserialize is removed, so the network
                            // response can replace it.
                            ClearCache();
                        }
                    }
                }

                base.Go();
            }

            private void UpdateCache()
            {
                _cache.StoreString(_versionIdCacheKey, _versionId);
                _cache.StoreString(_dataCacheKey, _responseJson);
            }

            private void ClearCache()
            {
                _cache.DeleteKey(_versionIdCacheKey);
                _cache.DeleteKey(_dataCacheKey);
            }

            /// <summary>
            /// Reached only on success, because DoCallback sends errors to HandleErrorInternal, so
            /// an error response is never cached. On a cache hit this rewrites the same data.
            /// </summary>
            protected override void DoCallbackInternal()
            {
                if (_versionId != null && _cache != null)
                {
                    UpdateCache();
                }

                base.DoCallbackInternal();
            }
        }
        //-------------------------------------------------------
        internal class DeleteCall<T> : AsyncCall<T> where T : class
        {
            /// <summary>
            /// Like GetCall but sends DELETE; the retry loop is otherwise the same.
            /// </summary>
            public DeleteCall(string url, List<string> headers, string userAgent, Action<T> callback, int timeout)
                : base(url, headers, userAgent, timeout)
            {
                Callback = callback;
            }
            
            protected override void Begin()
            {
                try
                {
                    Retries = 0;
                    while (Retries <= MaxRetries)
                    {
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                        AddHeaders(request);
                        request.ReadWriteTimeout = 3 * Timeout;
                        request.Timeout = Timeout;
                        // The method must be set before GetResponse; the signature was computed
                        // with DELETE as well.
                        request.Method = "DELETE";
                        Logger.Log(string.Format("\r\nHTTP {0} {1}", request.Method, Url));

                        if (ProcessRequest(request))
                        {
                            return;
                        }
                        else if (Retries < MaxRetries)
                        {
                            //Sleep before retry
                            Thread.Sleep(_random.Next(100, 500));
                            if(Error != null)
                                Logger.LogWarning("Retry:\n" + Error.ToString());
                        }

                        Retries++;
                    }
                }
                catch (Exception e)
                {
                    Error = new APIError(Url);
                    Error.Message = "Unknown error: " + e.ToString();
                    return;
                }
                finally
                {
                    IsComplete = true;
                }
            }
        }
        //-------------------------------------------------------
        internal class UploadCall<T> : AsyncCall<T> where T : class
        {
            private string _data;

            /// <summary>
            /// Request with a JSON body and the caller's method; _method is also what
            /// GetResponseJson logs.
            /// </summary>
            public UploadCall(string url, List<string> headers, string userAgent, string method, string data, Action<T> callback, int timeout)
                : base(url, headers, userAgent, timeout)
            {
                Callback = callback;
                _data = data;
                _method = method;
            }

            
            protected override void Begin()
            {
                try
                {
                    Retries = 0;
                    while (Retries <= MaxRetries)
                    {
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                        AddHeaders(request);
                        request.ReadWriteTimeout = 3 * Timeout;
                        request.Timeout = Timeout;
                        // Turns off the 100-Continue handshake on this request's ServicePoint, so
                        // the body is sent straight away. The ServicePoint is shared by requests
                        // to the same host.
                        request.ServicePoint.Expect100Continue = false;
                        request.Method = _method;

                        // Write failures are caught per attempt, so they lead to a retry rather
                        // than ending the call.
                        try
                        {
                            var requestStream = request.GetRequestStream();
                            using (var streamWriter = new StreamWriter(requestStream))
                            {
                                // StreamWriter defaults to UTF-8 without a byte-order mark.
                                // Disposing it closes the request stream, which must happen before
                                // GetResponse in ProcessRequest.
                                streamWriter.Write(_data);
                            }

                            if (ProcessRequest(request))
                            {
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            Error = new APIError(Url);
                            Error.Message = "Unable to write request data: " + e.ToString();
                        }

                        // Reached after a write failure or a retryable result. Unlike GetCall, any
                        // write exception is retried, whatever its kind.
                        if (Retries < MaxRetries)
                        {
                            //Sleep before retry
                            Thread.Sleep(_random.Next(100, 500));
                            if(Error != null)
                                Logger.LogWarning("Retry:\n" + Error.ToString());
                        }

                       

                        Retries++;
                    }
                }
                catch (Exception e)
                {
                    // Only errors outside the per-attempt try end up here, such as an invalid Url.
                    Error = new APIError(Url);
                    Error.Message = "Unknown error: " + e.ToString();
                    return;
                }
                finally
                {
                    IsComplete = true;
                }
            }
        }

        /// <summary>
        /// Return true to mark the error as handled, which stops the call's own ErrorCallback from
        /// running.
        /// </summary>
        public delegate bool GlobalErrorCallback(APIError error);
    }
}
