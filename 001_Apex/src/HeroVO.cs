/*
 * Keeps one list of clip names per voice event, filled in the inspector, and plays one clip from
 * the list through SoundManager. PlayTrigger stores the source it gets back. Update clears that
 * source on a later frame once it has stopped playing, so the field goes back to null after each
 * line ends.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a random voice line of the hero for each event and remembers the source that is playing.
/// </summary>
public class HeroVO : BaseScript
{
    public enum Trigger
    {
        Attacking,
        Damaged,
        Killed_Grunt,
        Killed_Brain,
        Killed_Militia,
        Killed_Carrier,
        Killed_Kamikazien,
        Killed_Brute,
        WaveComplete,
        WaveIncoming,
        ResourcePickup,
        InitialEncounter_Casual
    }

    /// <summary>
    /// The source of the last line PlayTrigger started. Update sets it to null after it stops
    /// playing.
    /// </summary>
    protected AudioSource audioSourceCurrent;

    /// <summary>
    /// One list of clip names per Trigger, each name handed to SoundManager.PlaySFX. An empty list
    /// makes its trigger silent.
    /// </summary>
    public List<string> attacking = new List<string>();
    public List<string> damaged = new List<string>();
    public List<string> killedGrunt = new List<string>();
    public List<string> killedBrain = new List<string>();
    public List<string> killedMilitia = new List<string>();
    public List<string> killedCarrier = new List<string>();
    public List<string> killedKamikazien = new List<string>();
    public List<string> killedBrute = new List<string>();
    public List<string> waveComplete = new List<string>();
    public List<string> waveIncoming = new List<string>();
    public List<string> resourcePickup = new List<string>();
    public List<string> initialEncounterCasual = new List<string>();

    protected virtual void Update()
    {
        if (audioSourceCurrent && !audioSourceCurrent.isPlaying)
        {
            audioSourceCurrent = null;
        }
    }

    public AudioSource PlayTrigger(Trigger trigger)
    {
        List<string> lines = null;
        // A trigger value with no case leaves lines null, so nothing plays.
        switch (trigger)
        {
            case Trigger.Attacking: lines = attacking; break;
            case Trigger.Damaged: lines = damaged; break;
            case Trigger.Killed_Grunt: lines = killedGrunt; break;
            case Trigger.Killed_Brain: lines = killedBrain; break;
            case Trigger.Killed_Militia: lines = killedMilitia; break;
            case Trigger.Killed_Carrier: lines = killedCarrier; break;
            case Trigger.Killed_Kamikazien: lines = killedKamikazien; break;
            case Trigger.Killed_Brute: lines = killedBrute; break;
            case Trigger.WaveComplete: lines = waveComplete; break;
            case Trigger.WaveIncoming: lines = waveIncoming; break;
            case Trigger.ResourcePickup: lines = resourcePickup; break;
            case Trigger.InitialEncounter_Casual: lines = initialEncounterCasual; break;
        }

        if (lines != null && lines.Count > 0)
        {
            // With ints, Random.Range excludes its max, so three lines give an index of 0, 1 or 2.
            // This draw does not go through GameRnd, so the session seed does not decide it.
            audioSourceCurrent = SoundManager.PlaySFX(lines[Random.Range(0, lines.Count)]);
        }

        // When nothing was played, this returns the source still held from an earlier line, or
        // null.
        return audioSourceCurrent;
    }
}
