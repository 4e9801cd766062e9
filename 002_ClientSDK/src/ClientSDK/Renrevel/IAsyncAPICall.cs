namespace ClientSDK.Renrevel {
  /// <summary>
  /// An API call in flight: once Done it holds either the response payload or the error.
  /// </summary>
  public interface IAsyncAPICall<TAccount, TPayload> : IAsyncOp {
    bool HasError { get; }
    APIError Error { get; }
    /// <summary>
    /// The account the server sent back with the reply, if any.
    /// </summary>
    TAccount Account { get; }
    bool HasResponse { get; }
    TPayload Response { get; }
  }
}
