namespace ClientSDK.Renrevel {
  /// <summary>
  /// Marks the offer types that MarketClient trades in.
  /// </summary>
  public interface IMarketOffer {
  }
}
