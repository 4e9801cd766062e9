namespace ClientSDK.Renrevel {
  /// <summary>
  /// Marks a message the server sends to an account.
  /// </summary>
  public interface IMessage {
  }
}
