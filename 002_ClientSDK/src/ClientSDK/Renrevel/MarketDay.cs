namespace ClientSDK.Renrevel {
  /// <summary>
  /// The day of the week of a market sales count.
  /// </summary>
  public enum MarketDay {
    Sunday,
    Monday,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday
  }
}
