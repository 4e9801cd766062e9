/// <summary>
/// Holds the game's shared constant values: enums for gender, room state, hero and zombien kinds,
/// the party size cap, layer names, animator parameter names, text colour codes, account stat keys
/// and tutorial ids. Each enum takes its values from its declaration order, starting at 0, so NONE
/// or None is the default of any field of that type that is never set. Moving or inserting a member
/// therefore changes the number behind every member after it.
/// </summary>
public class Constants
{
    public enum Gender
    {
        MALE,
        FEMALE
    }

    public enum RoomType
    {
        None,
        Available,
        Locked,
        Unavailable
    }

    public enum Heroes
    {
        NONE,
        PLAYER,
        BURNIE,
        GAVIN,
        GUS,
        MICHAEL,
        GEOFF,
        BARBARA,
        LINDSAY,
        ASHLEY
    }

    public enum Zombiens
    {
        NONE,
        GRUNT,
        BRAIN,
        BRUTE,
        KAMIKAZE,
        MILITIA,
        CARRIER
    }

    /// <summary>
    /// Cap on the number of members in a party.
    /// </summary>
    public const int MAX_PARTY_SIZE = 4;

    public class Layers
    {
        /// <summary>
        /// Layer names. ZombienStats returns Hero from EnemyLayerName, so renaming a value here
        /// changes the layer that zombiens treat as their enemies.
        /// </summary>
        public const string Level = "Collision_Level";
        public const string LevelStructure = "Collision_Level_Structure";
        public const string LevelDetail = "Collision_Level_Detail";
        public const string Defense = "Collision_Defense";
        public const string Hero = "Collision_Hero";
        public const string Zombien = "Collision_Zombien";
        public const string Item = "Collision_Item";
        public const string ProjectileHero = "Collision_ProjectileHero";
        public const string ProjectileZombien = "Collision_ProjectileZombien";
        public const string UI = "UI";
        public const string Dialogs = "Dialogs";
        public const string Input_Targetable = "Input_Targetable";
    }

    public class AnimatorParams
    {
        /// <summary>
        /// Parameter names that the animator is addressed by. The prefix of each member name gives
        /// the parameter type that the name is used with.
        /// </summary>
        public const string Float_Speed = "Speed";
        public const string Float_Direction = "Direction";
        public const string Bool_Attack = "Attack";
        public const string Int_Index = "Animation_Index";
        public const string Bool_Melee1 = "Equipped_Melee_1h";
        public const string Bool_Melee2 = "Equipped_Melee_2h";
        public const string Bool_Pistol = "Equipped_Pistol";
        public const string Bool_Rifle = "Equipped_Rifle";
    }

    /// <summary>
    /// Integer colour codes for text, from 0 to 3; outline colour 0 is the default.
    /// </summary>
    public const int kTextColorWhite = 0;
    public const int kTextColorRed = 1;
    public const int kTextColorGreen = 2;
    public const int kTextColorYellow = 3;
    public const int kTextOutlineColorDefault = 0;

    public class Stats
    {
        /// <summary>
        /// Account stat keys. Stats.cs and ZombienStats.cs write "damage_done", "critical_hits" and
        /// "trap_kills" as string literals, so changing a value here does not change those
        /// counters.
        /// </summary>
        public const string Zombiens_Killed = "zombiens_killed";
        public const string Weapons_Purchased = "weapons_purchased";
        public const string Critical_Hits = "critical_hits";
        public const string Heroes_Saved = "heroes_saved";
        public const string Heroes_Killed = "heroes_killed";
        public const string Rooms_Opened = "rooms_opened";
        public const string Traps_Crafted = "traps_crafted";
        public const string Traps_Activated = "traps_activated";
        public const string Trap_Kills = "trap_kills";
        public const string Defenses_Crafted = "defenses_crafted";
        public const string Defenses_Destroyed = "defenses_destroyed";
        public const string Sessions_Played = "sessions_played";
        public const string Longest_Session = "longest_session";
        public const string Average_Session = "average_session";
        public const string Time_Played = "time_played";
        public const string Damage_Done = "damage_done";
        public const string High_Score = "high_score";
        public const string Average_Score = "average_score";
        public const string Most_Waves = "most_waves";
        public const string Average_Waves = "average_waves";
    }

    public class TutorialIds
    {
        /// <summary>
        /// Some values differ from their member names: Resource is "resources" and HeroFound is
        /// "hero".
        /// </summary>
        public const string Welcome = "welcome";
        public const string Movement = "movement";
        public const string Enemy = "enemy";
        public const string Resource = "resources";
        public const string ScoreAndMoney = "score_and_money";
        public const string WeaponDispenser = "weapon_dispenser";
        public const string Doors = "doors";
        public const string Crafting = "crafting";
        public const string HeroFound = "hero";
        public const string PartyPanel = "party_panel";
        public const string Health = "health";
    }
}
