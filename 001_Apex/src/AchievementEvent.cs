/*
 * Holds one achievement's spec, its progress count and whether it unlocked.
 */
using System;

public class AchievementEvent
{
    public AchievementSpec Spec;
    public int Progress;
    public bool Unlocked;
}
