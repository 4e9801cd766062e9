/*
 * Plays zombien voice lines. PlayTrigger picks a random name from the list for the trigger and
 * plays it through SoundManager, keeping the returned source. Update drops that reference once the
 * source stops playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZombienVO : BaseScript
{
    public enum Trigger
    {
        Spawn,
        Death,
        Attack,
        Hit,
        Idle
    }

    protected AudioSource audioSourceCurrent;

    public List<string> spawn = new List<string>();
    public List<string> death = new List<string>();
    public List<string> attack = new List<string>();
    public List<string> hit = new List<string>();
    public List<string> idle = new List<string>();

    protected virtual void Update()
    {
        // Clears the reference once playback ends, so a later call with an empty list returns
        // null.
        if (audioSourceCurrent && !audioSourceCurrent.isPlaying)
        {
            audioSourceCurrent = null;
        }
    }

    public AudioSource PlayTrigger(Trigger trigger)
    {
        switch (trigger)
        {
            case Trigger.Spawn:
                if (spawn.Count > 0)
                {
                    // Random.Range with integer bounds excludes the maximum, so the index stays
                    // within the list.
                    audioSourceCurrent = SoundManager.PlaySFX(spawn[Random.Range(0, spawn.Count)]);
                }
                break;
            case Trigger.Death:
                if (death.Count > 0)
                {
                    audioSourceCurrent = SoundManager.PlaySFX(death[Random.Range(0, death.Count)]);
                }
                break;
            case Trigger.Attack:
                if (attack.Count > 0)
                {
                    audioSourceCurrent = SoundManager.PlaySFX(attack[Random.Range(0, attack.Count)]);
                }
                break;
            case Trigger.Hit:
                if (hit.Count > 0)
                {
                    audioSourceCurrent = SoundManager.PlaySFX(hit[Random.Range(0, hit.Count)]);
                }
                break;
            case Trigger.Idle:
                if (idle.Count > 0)
                {
                    audioSourceCurrent = SoundManager.PlaySFX(idle[Random.Range(0, idle.Count)]);
                }
                break;
        }

        // An empty list leaves the field unchanged, so this can return a source that is still
        // playing from an earlier call.
        return audioSourceCurrent;
    }
}
