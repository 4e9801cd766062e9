using UnityEngine;

/// <summary>
/// Turns sound effects and music on and off. Each change is applied at once and saved to the
/// PlayerPrefs keys that LoginController reads when the menu starts; Ok closes it with true.
/// </summary>
public class SettingsDialog : BaseView<bool, bool>
{
    private const string SOUND_FX_KEY = "zombiensSoundFxOn";
    private const string MUSIC_KEY = "zombiensMusicOn";

    public SpriteText SoundFx;
    public SpriteText Music;

    public override void OnDisplay()
    {
        ShowSettings();
    }

    /// <summary>
    /// Wired to the Sound Effects button.
    /// </summary>
    public void ToggleSoundFx()
    {
        bool on = Toggle(SOUND_FX_KEY);
        SoundManager.MuteSFX(!on);
        ShowSettings();
    }

    /// <summary>
    /// Wired to the Music button.
    /// </summary>
    public void ToggleMusic()
    {
        bool on = Toggle(MUSIC_KEY);
        SoundManager.MuteMusic(!on);
        ShowSettings();
    }

    /// <summary>
    /// Wired to the Ok button.
    /// </summary>
    public void Ok()
    {
        _result = true;
        Close();
    }

    private static bool IsOn(string key)
    {
        return PlayerPrefs.GetInt(key, 1) == 1;
    }

    private static bool Toggle(string key)
    {
        bool on = !IsOn(key);
        PlayerPrefs.SetInt(key, on ? 1 : 0);
        PlayerPrefs.Save();
        return on;
    }

    private void ShowSettings()
    {
        SoundFx.Text = "Sound Effects: " + (IsOn(SOUND_FX_KEY) ? "On" : "Off");
        Music.Text = "Music: " + (IsOn(MUSIC_KEY) ? "On" : "Off");
    }
}
