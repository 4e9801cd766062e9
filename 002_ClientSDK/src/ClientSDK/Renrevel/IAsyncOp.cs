namespace ClientSDK.Renrevel {
  /// <summary>
  /// An operation that finishes later; a coroutine waits on it until Done.
  /// </summary>
  public interface IAsyncOp {
    bool Done { get; }
  }
}
