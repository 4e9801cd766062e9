/*
 * Static helpers that pass audio requests on to SoundManager. They load clips by name, route hero
 * and zombien voice triggers to the object's voice component, and set the default volume caps.
 */
using UnityEngine;

public class SoundManagerProxy : BaseScript
{
	public const float kMusicVolumeMax = 0.4f;
	public const float kEffectVolumeMax = 1.0f;
	
	public static AudioSource heroAudioCurrent;


	public static void PlaySFX(string sfxName, bool looping = false)
	{
		AudioClip audioClip = SoundManager.Load(sfxName);
		SoundManager.PlaySFX(audioClip, looping);
	}

	public static void PlaySound_Hero(GameObject obj, HeroVO.Trigger trigger )
	{
		HeroVO vo = obj.GetComponent<HeroVO>();
		if(!vo) return;

		// Attack and damage lines bypass the single-voice gate below, so they play even while
		// another hero line is tracked.
		if (trigger == HeroVO.Trigger.Attacking || trigger == HeroVO.Trigger.Damaged)
		{
			vo.PlayTrigger(trigger);
			return;
		}
		
		// Unity's bool check is false for a null or destroyed source, so other triggers are
		// skipped only while the stored source still exists.
		if (heroAudioCurrent)
		{
			return;
		}

		heroAudioCurrent = vo.PlayTrigger(trigger);
	}
	
	public static void PlaySound_Zombien(GameObject obj, ZombienVO.Trigger trigger )
	{
		ZombienVO vo = obj.GetComponent<ZombienVO>();
		if(!vo) return;

		vo.PlayTrigger(trigger);
	}

	public static void StopSFX()
	{
		SoundManager.StopSFX();
	}

	public static float MusicVolume
	{
		get { return SoundManager.GetVolumeMusic(); }
		set { SoundManager.SetVolumeMusic(value); }
	}

	public static float SFXVolume
	{
		get { return SoundManager.GetVolumeSFX(); }
		set { SoundManager.SetVolumeSFX(value); }
	}

	public static void InitSettings()
	{
		if (AdminFlags.IsSet("disableAudioInEditor"))
		{
			SoundManager.Instance.muted = true;
		}
		MusicVolume = kMusicVolumeMax;
		SFXVolume = kEffectVolumeMax;
	}
}
