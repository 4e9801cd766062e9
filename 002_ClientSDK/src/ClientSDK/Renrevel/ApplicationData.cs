/*
 * Plain data classes that are mapped to and from the server's JSON for settings, provider logins,
 * leaderboards, friends and purchases.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ClientSDK.Renrevel {
  public class ApplicationSettings {
    public Dictionary<string, string> Data;
    public Dictionary<string, string> Versions;
    public string HumanId;
    public Dictionary<string, string> PushNotifs;
    public Dictionary<string, object> Config;
  }

  public class ProviderEntry<TData> : IEquatable<ProviderEntry<TData>> where TData : class {
    public ProviderType Provider;
    public string Uid;
    public string AuthToken;
    public TData Data;
    /// <summary>
    /// Two entries are equal when Provider and Uid match, and AuthToken and Data are ignored, so an
    /// entry with a refreshed token still equals the old one. other must not be null.
    /// </summary>
    public bool Equals(ProviderEntry<TData> other) {
      return Provider == other.Provider && Uid == other.Uid;
    }
  }

  public class LeaderboardEntry<TData> where TData : class {
    public string Name;
    public int Score;
    public TData Data;
  }

  public class Leaderboard {
    public string Id;
    public string Name;
    public LeaderboardScore[] Scores;
  }

  public class LeaderboardScore {
    public int Score;
    public string Name;
    public string AccountId;
    public Dictionary<string, object> Data;
  }

  public class FriendEntry {
    public string Uid;
    /// <summary>
    /// Name and Picture default to empty strings, so an entry built without them never holds null
    /// in those fields.
    /// </summary>
    public string Name = string.Empty;
    public string Picture = string.Empty;
    /// <summary>A friend who does not play yet and can only be invited.</summary>
    public bool InviteOnly;
    /// <summary>The player's own entry on the network the friend was found through.</summary>
    [JsonFx.Json.JsonIgnore]
    public object Provider;
  }

  public class Purchase {
    /// <summary>
    /// JsonFx reads and writes Id under the JSON key _id.
    /// </summary>
    [JsonFx.Json.JsonName("_id", JsonFx.Json.JsonNameAttribute.ReadWriteMode.ReadWrite)]
    public string Id;
    public string AccountId;
    public int Quantity;
    public Hashtable Receipt;
    public string Status;
    public string Store;
    public string TransactionId;
  }
}
