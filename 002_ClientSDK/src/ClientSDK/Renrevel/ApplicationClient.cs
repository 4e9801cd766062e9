/*
 * Wraps the application server's HTTP API as typed calls, each taking a success callback and an
 * error callback and returning the IAsyncAPICall that comes back from the shared WWWConnection.
 * Each public call chooses a resource path, an HTTP method and, where needed, an auth token, a
 * query map and a request body. It then forwards them to Connection.GetObject, UploadObject or
 * GetDataFile. Some calls also pass one of the empty protected virtual On...Complete methods, so a
 * subclass can override those to act on the response and a versions map. The nested Requests and
 * Responses classes define the JSON bodies, and APIError and APIException carry failures.
 */
using System.Collections.Generic;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel {
  /// <summary>
  /// Json data will be serialized as is from within the containing object.  This will allow you to treat it as an
  /// encoded json string that can be turned into an arbitrary type based on some other criteria.  For example,
  /// if an action occurs on an object, you may have different Json data payloads for different types of actions.
  /// </summary>
  public class JsonData {

    /// <summary>
    /// JsonFx builds the object through this constructor and keeps the incoming value as the string
    /// Value.
    /// </summary>
    [JsonFx.Json.JsonConstructor]
    public JsonData(string value) {
      Value = value;
    }

    public string Value { get; private set; }

    /// <summary>
    /// Parses Value again on every call and caches nothing, so repeated calls return separate
    /// objects.
    /// </summary>
    public T Deserialize<T>() where T : class, new() {
      return Json.GetObjectFromJson<T>(Value);
    }
  }

  /// <summary>
  /// Any unhandled web based errors should be wrapped in APIError instances.
  /// </summary>
  public class APIException : System.Exception {
    /// <summary>
    /// The error details live only in Error, because the base exception is built with no message of
    /// its own. Callers should read Error, or its ToString, for the URL and status.
    /// </summary>
    public APIException(APIError error) {
      Error = error;
    }

    public APIError Error { get; private set; }
  }

  /// <summary>
  /// Object representation of web based errors.
  /// </summary>
  public class APIError {
    public APIError() {
    }

    /// <summary>
    /// Sets StatusCode to HttpStatusCode.Unused (306) instead of leaving the enum default of 0.
    /// StatusDescription and Message stay null until something fills them in.
    /// </summary>
    public APIError(string url) {
      Url = url;
      StatusCode = System.Net.HttpStatusCode.Unused;
    }

    /// <summary>
    /// The URL of the service being requested.
    /// </summary>
    /// <value>The URL.</value>
    public string Url { get; internal set; }

    /// <summary>
    /// Http status related to error.
    /// </summary>
    /// <value>The status code.</value>
    public System.Net.HttpStatusCode StatusCode { get; internal set; }
    /// <summary>
    /// Http Status line describing error.
    /// </summary>
    /// <value>The status description.</value>
    public string StatusDescription { get; internal set; }
    /// <summary>
    /// The Http payload
    /// </summary>
    /// <value>The message.</value>
    [JsonFx.Json.JsonName("error", JsonFx.Json.JsonNameAttribute.ReadWriteMode.ReadWrite)]
    public string Message { get; set; }

    /// <summary>
    /// Formats one header line followed by three tab-indented fields, for example "APIError
    /// accounts/42" then "\tMessage=..." on the next line. Null fields print as empty text.
    /// </summary>
    public override string ToString() {
      return
        $"APIError {Url}\n\tMessage={Message}\n\tStatusCode={StatusCode}\n\tStatusDescription={StatusDescription}\n\t";
    }
  }

  /// <summary>
  /// This is the client wrapper for accessing the application server.
  /// </summary>
  public class ApplicationClient<TServerMessage, TAccount, TFriendData> : BaseClient<TServerMessage, TAccount>
    where TServerMessage : class
    where TAccount : class
    where TFriendData : class {
    /// <summary>
    /// Every call below goes through this connection, which the base class stores as Connection.
    /// </summary>
    public ApplicationClient(WWWConnection<TServerMessage, TAccount> connection) : base(connection) {
    }

// ------------------------------------------------------------------------
// CLIENT API
// ------------------------------------------------------------------------
    public class Requests {
      public class AuthenticationRequest {
        /// <summary>
        /// Authenticate overwrites this with the connection's configured AppId, so any value set
        /// here by the caller is discarded.
        /// </summary>
        public int AppId = 0;

        /// <summary>
        ///   If upsert is provided, the account will be created if one doesn't already exist with that provider.
        /// </summary>
        public bool Upsert = false;

        /// <summary>
        ///   List of providers to use to authenticate the account.
        /// </summary>
        public List<ProviderEntry<TFriendData>> Providers;
      }

      public class UpdateProvidersRequest {
        /// <summary>
        /// Allowed values are add or remove
        /// </summary>
        public string Action;

        /// <summary>
        ///   List of providers to use to authenticate the account.
        /// </summary>
        public List<ProviderEntry<TFriendData>> Providers;
      }

      public class LeaderboardRequest {
        /// <summary>
        /// Maps each leaderboard key to the entries being reported for it, so one request can
        /// report to several leaderboards at once.
        /// </summary>
        public Dictionary<string, LeaderboardEntry<TFriendData>[]> Leaderboards;
      }

      public class UpdateFriendsRequest {
        public bool Background;
        /// <summary>
        /// Friend lists grouped by the provider network they were read from.
        /// </summary>
        public Dictionary<ProviderType, List<FriendEntry>> Networks;
      }

      public class VerifyPurchaseRequest {
        public string Store;
        public string StoreReceipt;
      }

      public class CreateMessageRequest {
        /// <summary>
        /// Builds the nested body that the messages endpoint receives: Message holds type, text and
        /// data, and Options holds push. For example, recipients ["a","b"], type "gift" and push
        /// true give Recipients ["a","b"], Message {type:"gift", text, data} and Options
        /// {push:true}. The setters are protected, so outside code cannot replace these members
        /// after construction.
        /// </summary>
        public CreateMessageRequest(string[] recipientIds, string messageType, string text, Dictionary<string, object> data,
          bool push) {
          Recipients = recipientIds;
          Message = new Dictionary<string, object>();
          Message["type"] = messageType;
          Message["text"] = text;
          Message["data"] = data;
          Options = new Dictionary<string, object>();
          Options["push"] = push;
        }

        public string[] Recipients { get; protected set; }
        public Dictionary<string, object> Message { get; protected set; }
        public Dictionary<string, object> Options { get; protected set; }
      }

      public class AcceptMessagesRequest {
        public string[] MessageIds;
      }
    }

    public class Responses {
      public abstract class BaseResponse {
        protected BaseResponse() {
        }
      }

      public class AccountResponse : BaseResponse {
        public TAccount Account;
      }

      public class SettingsResponse : BaseResponse {
        public ApplicationSettings Settings;
      }

      public class GetDataVersionResponse : BaseResponse {
        public string Version;
      }

      public class HealthCheckResponse : BaseResponse {
      }

      public class LeaderboardResponse : BaseResponse {
      }

      public class GetLeaderboardResponse : BaseResponse {
        public Leaderboard[] Leaderboards;
      }

      public class FriendsResponse : BaseResponse {
        public TAccount Account;
      }

      public class GetFriendsResponse : BaseResponse {
        public TAccount[] Accounts;
      }

      public class VerifyPurchaseResponse : BaseResponse {
        public Purchase Purchase;
      }

      public class CreateMessageResponse : BaseResponse {
        public int MessageCount;
      }

      public class GetMessagesResponse : BaseResponse {
        public TServerMessage[] Messages;
      }

      public class AcceptMessagesResponse : BaseResponse {
        public TServerMessage[] Messages;
      }
    }

    /// <summary>
    /// Sends no query map and no auth token, and passes OnHealthCheckComplete as the completion
    /// handler.
    /// </summary>
    public IAsyncAPICall<TAccount, Responses.HealthCheckResponse> HealthCheck(System.Action<Responses.HealthCheckResponse> callback,
      System.Action<APIError> errorCallback) {
      return Connection.GetObject<Responses.HealthCheckResponse>("healthcheck", null, null, callback, errorCallback,
        OnHealthCheckComplete);
    }

    /// <summary>
    /// Mutates the caller's request by stamping Connection.Config.AppId into it, then POSTs it to
    /// authenticate with OnAuthenticationComplete as the completion handler.
    /// </summary>
    public IAsyncAPICall<TAccount, Responses.AccountResponse> Authenticate(Requests.AuthenticationRequest request,
      System.Action<Responses.AccountResponse> callback,
      System.Action<APIError> errorCallback) {
      request.AppId = Connection.Config.AppId;
      return Connection.UploadObject<Responses.AccountResponse>("authenticate", "POST", request, callback, errorCallback,
        OnAuthenticationComplete);
    }

    /// <summary>
    /// Uses the GetObject overload that takes no query map, and unlike GetAccount it puts no
    /// account id in the path.
    /// </summary>
    public IAsyncAPICall<TAccount, Responses.AccountResponse> GetMe(string authToken, System.Action<Responses.AccountResponse> callback,
      System.Action<APIError> errorCallback) {
      return Connection.GetObject<Responses.AccountResponse>("me", authToken, callback, errorCallback, OnGetMe);
    }

    public IAsyncAPICall<TAccount, Responses.AccountResponse> GetAccount(string accountId, string authToken,
      System.Action<Responses.AccountResponse> callback, System.Action<APIError> errorCallback) {
      // accountId is inserted into the path as given, so "42" becomes accounts/42. UpdateAccount,
      // UpdateProviders, UpdateFriends, GetFriends and VerifyPurchase build their paths the same
      // way.
      var path = $"accounts/{accountId}";
      return Connection.GetObject<Responses.AccountResponse>(path, authToken, callback, errorCallback, OnGetAccount);
    }

    public IAsyncAPICall<TAccount, Responses.AccountResponse> UpdateAccount(TAccount account, string accountId,
      string authToken, System.Action<Responses.AccountResponse> callback,
      System.Action<APIError> errorCallback) {
      var path = $"accounts/{accountId}";
      // The account object itself is the PUT body, with OnUpdateAccountComplete as the completion
      // handler.
      return Connection.UploadObject<Responses.AccountResponse>(path, "PUT", authToken, account, callback, errorCallback,
        OnUpdateAccountComplete);
    }

    public IAsyncAPICall<TAccount, Responses.AccountResponse> UpdateProviders(Requests.UpdateProvidersRequest request,
      string accountId, string authToken, System.Action<Responses.AccountResponse> callback,
      System.Action<APIError> errorCallback) {
      // Shares OnUpdateAccountComplete with UpdateAccount, so an override of that handler runs
      // after both calls.
      var path = $"accounts/{accountId}/providers";
      return Connection.UploadObject<Responses.AccountResponse>(path, "PUT", authToken, request, callback, errorCallback,
        OnUpdateAccountComplete);
    }

    public IAsyncAPICall<TAccount, Responses.SettingsResponse> GetSettings(System.Action<Responses.SettingsResponse> callback,
      System.Action<APIError> errorCallback) {
      // Fetched without an auth token or query map, with OnGetSettingsComplete as the completion
      // handler.
      return Connection.GetObject<Responses.SettingsResponse>("settings", null, null, callback, errorCallback, OnGetSettingsComplete);
    }

    public IAsyncAPICall<TAccount, JsonData> GetDataFile(string dataUrl, System.Action<JsonData> callback, System.Action<APIError> errorCallback,
      int timeout) {
      // Passes the URL and timeout straight to the connection. The body comes back as JsonData, so
      // the caller chooses the type to deserialize into.
      return Connection.GetDataFile(dataUrl, callback, errorCallback, timeout);
    }

    public virtual IAsyncOp ReportScore(string leaderboardId, int score) {
      // Always throws unless a subclass overrides it. Reporting through this class goes through
      // ReportScores, which takes a batch request.
      throw new System.Exception("ApplicationClient.ReportScore() must be overridden to use.");
    }

    public IAsyncAPICall<TAccount, Responses.LeaderboardResponse> ReportScores(Requests.LeaderboardRequest request, string authToken,
      System.Action<Responses.LeaderboardResponse> callback, System.Action<APIError> errorCallback) {
      // Passes no completion handler, so there is no virtual method to override for this call. The
      // same holds for GetScores, GetFriends, VerifyPurchase and the three message calls.
      return Connection.UploadObject<Responses.LeaderboardResponse>("leaderboards", "POST", authToken, request, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.GetLeaderboardResponse> GetScores(string authToken, string leaderboardId, LeaderboardFilter filter,
      System.Action<Responses.GetLeaderboardResponse> callback, System.Action<APIError> errorCallback) {
      // The leaderboard id and the filter are sent as the query parameters name and filter, and
      // the filter is sent as its ToString text.
      var query = new Dictionary<string, string>
      {
        { "name", leaderboardId },
        { "filter", filter.ToString() }
      };
      return Connection.GetObject<Responses.GetLeaderboardResponse>("leaderboards", query, authToken, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.FriendsResponse> UpdateFriends(Requests.UpdateFriendsRequest request, string accountId,
      string authToken, System.Action<Responses.FriendsResponse> callback, System.Action<APIError> errorCallback) {
      var path = $"accounts/{accountId}/friends";
      return Connection.UploadObject<Responses.FriendsResponse>(path, "PUT", authToken, request, callback, errorCallback,
        OnUpdateFriendsComplete);
    }

    public IAsyncAPICall<TAccount, Responses.GetFriendsResponse> GetFriends(string accountId, string authToken,
      System.Action<Responses.GetFriendsResponse> callback, System.Action<APIError> errorCallback) {
      var path = $"accounts/{accountId}/friends";
      // Passes a null query map along with the auth token.
      return Connection.GetObject<Responses.GetFriendsResponse>(path, null, authToken, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.VerifyPurchaseResponse> VerifyPurchase(Requests.VerifyPurchaseRequest request, string accountId,
      string authToken, System.Action<Responses.VerifyPurchaseResponse> callback = null, System.Action<APIError> errorCallback = null) {
      // callback and errorCallback default to null and are forwarded to the connection unchanged.
      var path = $"accounts/{accountId}/purchases";
      return Connection.UploadObject<Responses.VerifyPurchaseResponse>(path, "POST", authToken, request, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.CreateMessageResponse> CreateMessage(Requests.CreateMessageRequest request, string authToken,
      System.Action<Responses.CreateMessageResponse> callback,
      System.Action<APIError> errorCallback) {
      // POSTs the body built by CreateMessageRequest, and the response carries MessageCount.
      return Connection.UploadObject<Responses.CreateMessageResponse>("messages", "POST", authToken, request, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.GetMessagesResponse> GetMessages(string authToken,
      System.Action<Responses.GetMessagesResponse> callback, System.Action<APIError> errorCallback = null) {
      return Connection.GetObject<Responses.GetMessagesResponse>("messages", null, authToken, callback, errorCallback);
    }

    public IAsyncAPICall<TAccount, Responses.AcceptMessagesResponse> AcceptMessages(Requests.AcceptMessagesRequest request,
      string authToken, System.Action<Responses.AcceptMessagesResponse> callback,
      System.Action<APIError> errorCallback = null) {
      // PUTs the list of message ids to messages/accept, and the response carries a Messages
      // array.
      return Connection.UploadObject<Responses.AcceptMessagesResponse>("messages/accept", "PUT", authToken, request, callback, errorCallback);
    }

    /// <summary>
    /// These On... methods are empty virtual handlers that are handed to Connection alongside the
    /// user callback. Each one receives the parsed response and a string-to-int versions map from
    /// the connection, and a subclass overrides them to react to results.
    /// </summary>
    protected virtual void OnAuthenticationComplete(Responses.AccountResponse response, Dictionary<string, int> versions) {
    }

    protected virtual void OnGetMe(Responses.AccountResponse response, Dictionary<string, int> versions) {
    }

    protected virtual void OnGetAccount(Responses.AccountResponse response, Dictionary<string, int> versions) {
    }

    protected virtual void OnHealthCheckComplete(Responses.HealthCheckResponse response, Dictionary<string, int> versions) {
    }

    /// <summary>
    /// Passed by both UpdateAccount and UpdateProviders, so an override here sees the results of
    /// both.
    /// </summary>
    protected virtual void OnUpdateAccountComplete(Responses.AccountResponse response, Dictionary<string, int> versions) {
    }

    protected virtual void OnGetSettingsComplete(Responses.SettingsResponse response, Dictionary<string, int> versions) {
    }

    protected virtual void OnUpdateFriendsComplete(Responses.FriendsResponse response, Dictionary<string, int> versions) {
    }
  }
}
