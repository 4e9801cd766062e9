// Stands in for the sound plug-in's SoundManager: the volumes and mutes the game sets, and sound effects
// played on AudioSources of its own object, kept across scene loads. There is no audio: a clip is named
// by the sound it stands for and lasts ClipLength seconds, so a source reports isPlaying for that long.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    /// <summary>The length of every clip, in seconds.</summary>
    public const float ClipLength = 1f;

    private static SoundManager s_instance;

    private readonly List<AudioSource> _sfxSources = new List<AudioSource>();
    private bool _sfxMuted;
    private bool _musicMuted;

    /// <summary>Caps on the effect and music levels: a sound plays at level x cap.</summary>
    public float maxSFXVolume = 1f;
    public float maxMusicVolume = 1f;

    /// <summary>Silences every sound.</summary>
    public bool muted;

    /// <summary>The effect and music levels, from 0 to 1.</summary>
    public float SFXVolume { get; set; } = 1f;
    public float MusicVolume { get; set; } = 1f;

    /// <summary>The one SoundManager, made on first use.</summary>
    public static SoundManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                var go = new GameObject("SoundManager");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<SoundManager>();
            }
            return s_instance;
        }
    }

    /// <summary>The clip of the named sound.</summary>
    public static AudioClip Load(string clipName)
    {
        return string.IsNullOrEmpty(clipName) ? null : new AudioClip(clipName, ClipLength);
    }

    /// <summary>A clip from the named group of sounds.</summary>
    public static AudioClip LoadFromGroup(string groupName)
    {
        return Load(groupName);
    }

    public static AudioSource PlaySFX(string clipName, bool looping = false)
    {
        return PlaySFX(Load(clipName), looping);
    }

    /// <summary>Plays the clip on a free source at the effect volume and returns that source; null without a clip.</summary>
    public static AudioSource PlaySFX(AudioClip clip, bool looping = false)
    {
        if (clip == null)
        {
            return null;
        }
        var manager = Instance;
        var source = manager._sfxSources.Find(s => !s.isPlaying);
        if (source == null)
        {
            source = manager.gameObject.AddComponent<AudioSource>();
            manager._sfxSources.Add(source);
        }
        source.clip = clip;
        source.loop = looping;
        source.volume = (manager.muted || manager._sfxMuted) ? 0f : manager.SFXVolume * manager.maxSFXVolume;
        source.Play();
        return source;
    }

    public static void StopSFX()
    {
        foreach (var source in Instance._sfxSources)
        {
            source.Stop();
        }
    }

    public static void MuteSFX(bool mute)
    {
        Instance._sfxMuted = mute;
        foreach (var source in Instance._sfxSources)
        {
            source.volume = (mute || Instance.muted) ? 0f : Instance.SFXVolume * Instance.maxSFXVolume;
        }
    }

    public static void MuteMusic(bool mute)
    {
        Instance._musicMuted = mute;
    }

    public static float GetVolumeSFX()
    {
        return Instance.SFXVolume;
    }

    public static void SetVolumeSFX(float volume)
    {
        Instance.SFXVolume = Mathf.Clamp01(volume);
    }

    public static float GetVolumeMusic()
    {
        return Instance.MusicVolume;
    }

    public static void SetVolumeMusic(float volume)
    {
        Instance.MusicVolume = Mathf.Clamp01(volume);
    }
}
