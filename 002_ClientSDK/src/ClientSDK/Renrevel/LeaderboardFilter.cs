namespace ClientSDK.Renrevel {
  /// <summary>
  /// Which scores of a leaderboard GetScores asks for; the name is sent as the filter value.
  /// </summary>
  public enum LeaderboardFilter {
    global
  }
}
