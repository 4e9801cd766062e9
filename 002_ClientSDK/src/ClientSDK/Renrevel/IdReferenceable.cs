namespace ClientSDK.Renrevel {
  /// <summary>
  /// An object that references and containers can point at by its id.
  /// </summary>
  public interface IdReferenceable {
    string Id { get; }
  }
}
