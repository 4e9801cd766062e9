/*
 * Holds the game quality level, persisted in PlayerPrefs as an int. A level of NONE or AUTO
 * resolves to the device level, which this code sets to HIGH. IsAtLeast compares levels by their
 * order in the enum.
 */
using UnityEngine;

public static class Quality {
    private static GameQuality s_level = GameQuality.NONE;
    private static GameQuality s_levelForDevice = GameQuality.NONE;
    private static readonly string QUALITY_KEY = "zombiensGameQualityLevel"; // PlayerPrefs key

    public enum GameQuality {
        NONE,
        AUTO,
        LOW,
        MEDIUM,
        HIGH,
    }

    public static GameQuality Level {
        get {
            // A cached concrete level skips PlayerPrefs, while NONE or AUTO rereads the stored
            // value on every get.
            if (s_level != GameQuality.NONE && s_level != GameQuality.AUTO) {
                return s_level;
            }
        
            if (PlayerPrefs.HasKey(QUALITY_KEY)) {
                var value = PlayerPrefs.GetInt(QUALITY_KEY);
                s_level = (GameQuality)value;
            }

            if (s_level == GameQuality.NONE) {
                s_level = GameQuality.AUTO;
            }

            if (s_level == GameQuality.AUTO) {
                return LevelForDevice;
            }

            return s_level;
        }

        set {
            if (value == GameQuality.NONE) {
                return; // cannot set to none
            }

            // Stored as the enum's int, so reordering the enum changes what saved values mean.
            PlayerPrefs.SetInt(QUALITY_KEY, (int)value);
            s_level = value;
        }
    }

    public static bool IsAtLeast(GameQuality level) {
        var quality = Level;
        // Relies on enum order, where LOW < MEDIUM < HIGH. For example, IsAtLeast(MEDIUM) is true
        // when Level is HIGH.
        return quality.CompareTo(level) >= 0;
    }

    public static bool IsAutomatic {
        // Stays true until a concrete level is read or set; a stored AUTO leaves it true.
        get { return s_level == GameQuality.AUTO || s_level == GameQuality.NONE; }
    }

    private static GameQuality LevelForDevice {
        get {
            if (s_levelForDevice != GameQuality.NONE && s_levelForDevice != GameQuality.AUTO) {
                return s_levelForDevice;
            }

            s_levelForDevice = GameQuality.HIGH;
            return s_levelForDevice;
        }
    }

    public static bool IsPhone {
        get {
            return false;
        }
    }
}
