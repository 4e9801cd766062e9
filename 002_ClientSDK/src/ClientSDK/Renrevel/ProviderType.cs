namespace ClientSDK.Renrevel {
  /// <summary>
  /// The networks an account signs in with. The game spells some of them two ways; each spelling
  /// after the first names the same provider, and JSON carries the first.
  /// </summary>
  public enum ProviderType {
    RENREVEL,
    FACEBOOK,
    IOS,
    GAMECIRCLE,
    GOOGLEPLAY,
    STEAM_32,
    STEAM_64,
    Facebook = FACEBOOK,
    GAMECENTER = IOS,
    GAME_CENTER = IOS,
    Steam = STEAM_64
  }
}
