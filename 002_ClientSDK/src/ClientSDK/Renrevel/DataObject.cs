namespace ClientSDK.Renrevel {
  /// <summary>
  /// A static data object, kept in DataCache by type and id.
  /// </summary>
  public interface DataObject : IdReferenceable {
  }
}
