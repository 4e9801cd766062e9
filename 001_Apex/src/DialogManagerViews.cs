/// <summary>
/// The views DialogManager shows, one per prefab in its ViewPrefabRegistry; each label is the
/// prefab's name in UPPER_SNAKE form. The input and output types that go with each are noted.
/// </summary>
public static class DialogManagerViews {

    private const string SYSTEM = "DialogManager";

    /// <summary>bool → bool</summary>
    public static readonly ViewEnum CONFLICT_DIALOG = new ViewEnum(SYSTEM, "CONFLICT_DIALOG");
    /// <summary>bool → bool</summary>
    public static readonly ViewEnum SETTINGS_DIALOG = new ViewEnum(SYSTEM, "SETTINGS_DIALOG");
    /// <summary>bool → bool</summary>
    public static readonly ViewEnum ACHIEVEMENTS_DIALOG = new ViewEnum(SYSTEM, "ACHIEVEMENTS_DIALOG");
    /// <summary>bool → bool</summary>
    public static readonly ViewEnum STATS_DIALOG = new ViewEnum(SYSTEM, "STATS_DIALOG");
    /// <summary>string (hero id) → string (chosen hero id)</summary>
    public static readonly ViewEnum CHARACTER_SELECTION_DIALOG = new ViewEnum(SYSTEM, "CHARACTER_SELECTION_DIALOG");
    /// <summary>string (leaderboard id) → bool</summary>
    public static readonly ViewEnum LEADERBOARDS_DIALOG = new ViewEnum(SYSTEM, "LEADERBOARDS_DIALOG");
    /// <summary>ZombienInfoDialog.CharacterInfoData → string</summary>
    public static readonly ViewEnum ZOMBIEN_INFO_DIALOG = new ViewEnum(SYSTEM, "ZOMBIEN_INFO_DIALOG");
    /// <summary>MessageDialog.MessageData → bool</summary>
    public static readonly ViewEnum MESSAGE_DIALOG = new ViewEnum(SYSTEM, "MESSAGE_DIALOG");
    /// <summary>bool → PauseDialog.Response</summary>
    public static readonly ViewEnum PAUSE_DIALOG = new ViewEnum(SYSTEM, "PAUSE_DIALOG");
    /// <summary>GameSessionData → bool</summary>
    public static readonly ViewEnum GAME_OVER_DIALOG = new ViewEnum(SYSTEM, "GAME_OVER_DIALOG");
    /// <summary>WeaponSpec → bool</summary>
    public static readonly ViewEnum WEAPON_DISPENSER_DIALOG = new ViewEnum(SYSTEM, "WEAPON_DISPENSER_DIALOG");
    /// <summary>Door → bool</summary>
    public static readonly ViewEnum ROOM_UNLOCK_DIALOG = new ViewEnum(SYSTEM, "ROOM_UNLOCK_DIALOG");
}
