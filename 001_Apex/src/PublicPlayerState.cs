using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using JsonFx.Json;

public class PublicPlayerState
{
    #region Messy encoded objects

    /// <summary>
    /// AchievementLog object that is one-off encoded in base64 when saved to the server,
    /// and is decoded the first time that it is accessed.
    /// </summary>
    protected EncodedObject<AchievementLog> _achievementLog;

    // <summary>
    // StatTracker object that is one-off encoded in base64 when saved to the server,
    // and is decoded the first time that it is accessed.
    // </summary>
    protected EncodedObject<StatTracker> _statTracker;

    #endregion

    #region Properties

    /// <summary>
    /// List of weapon stock ids that the user has purchased.
    /// </summary>
    public List<string> WeaponsPurchased { get; set; }

    /// <summary>
    /// List of weapon stock ids that have made a kill.
    /// </summary>
    public List<string> WeaponsThatKilled { get; set; }

    /// <summary>
    /// Id of the currently select hero character.
    /// </summary>
    public string HeroId { get; set; }

    /// <summary>
    /// User supplied arbitrary name to show web, shouldn't be assumed to be unique. Required field, but can be set to something generic.
    /// </summary>
    public string Alias { get; set; }

    /// <summary>
    /// Object containing Amplify version numbers for the data files used.
    /// </summary>
    public VersionData DataVersion { get; set; }

    /// <summary>
    /// Achievements that device owner has completed
    /// </summary>
    [JsonIgnore]
    public AchievementLog AchievementLog
    {
        // Reads go through the encoded wrapper, which decodes on first access.
        get { return _achievementLog.Get(); }
        set { _achievementLog.Set(value); }
    }

    /// <summary>
    /// Player stats related to the gameplay
    /// </summary>
    public StatTracker Stats
    {
        get { return _statTracker.Get(); }
        set { _statTracker.Set(value); }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Default constructor, initializes collections.
    /// </summary>
    public PublicPlayerState()
    {
        // The wrapper must exist before the AchievementLog setter runs, since the setter writes
        // through it.
        this._achievementLog = new EncodedObject<AchievementLog>();
        this.AchievementLog = new AchievementLog();
        // Same ordering rule as above: the StatTracker wrapper is created before Stats is
        // assigned.
        this._statTracker = new EncodedObject<StatTracker>();
        this.Stats = new StatTracker();
        this.WeaponsPurchased = new List<string>();
        this.WeaponsThatKilled = new List<string>();
        
        var rand = new Random();
        // Upper bound is exclusive, so the suffix is a six-digit number from 100000 to 999998; two
        // players can still get the same alias.
        int randID = rand.Next(100000, 999999);
        this.Alias = "Tourist " + randID;
    }

    #endregion
}
