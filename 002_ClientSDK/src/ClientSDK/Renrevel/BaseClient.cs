namespace ClientSDK.Renrevel {
  /// <summary>
  /// This is the master client class that all other client wrappers will derive from
  /// </summary>
  public abstract class BaseClient<TServerMessage, TAccount>
    where TServerMessage : class
    where TAccount : class {
    /// <summary>
    /// Optional cache for HTTP request data
    /// </summary>
    protected APICache _cache;

    /// <summary>
    /// This constructor leaves _cache null; a cache is optional.
    /// </summary>
    public BaseClient(WWWConnection<TServerMessage, TAccount> connection) {
      Connection = connection;
    }
    /// <summary>
    /// Constructor allows you to set your own cache for all HTTP request data.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="cache"></param>
    public BaseClient(WWWConnection<TServerMessage, TAccount> connection, APICache cache) : this(connection) {
      // Chains to the single-argument constructor, so Connection is set first and the cache is
      // added after it.
      _cache = cache;
    }

		public WWWConnection<TServerMessage, TAccount> Connection { get; private set; }
  }
}
