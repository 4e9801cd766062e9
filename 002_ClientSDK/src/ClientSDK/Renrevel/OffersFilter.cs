namespace ClientSDK.Renrevel {
  /// <summary>
  /// Search fields for MarketClient.GetOffers; a null field is left out of the query.
  /// </summary>
  public class OffersFilter {
    public string OfferType;
    public string OrderType;
    public string Status;
    public string ItemId;
    public string GroupId;
    public string OwnerId;
    public string Query;
  }
}
