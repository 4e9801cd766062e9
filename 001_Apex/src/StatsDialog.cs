/*
 * Builds the stats text each time the dialog shows: one line per labelled count from COUNTS, then
 * play time and longest game as durations.
 */
using System;

/// <summary>
/// Shows the player's lifetime stats, as the account keeps them.
/// </summary>
public class StatsDialog : BaseView<bool, bool>
{
    /// <summary>
    /// Each row pairs the label shown with the stat key that is read as an int.
    /// </summary>
    private static readonly string[,] COUNTS =
    {
        { "Games played", "sessions_played" },
        { "High score", "high_score" },
        { "Most waves", "most_waves" },
        { "Zombiens killed", "zombiens_killed" },
        { "Rooms opened", "rooms_opened" },
        { "Heroes saved", "heroes_saved" },
        { "Traps crafted", "traps_crafted" },
        { "Defenses crafted", "defenses_crafted" },
        { "Weapons purchased", "weapons_purchased" },
    };

    public SpriteText Stats;

    public override void OnDisplay()
    {
        var stats = Account.Instance.PublicData.Stats;
        string text = string.Empty;
        for (int n = 0; n < COUNTS.GetLength(0); n++)
        {
            text += COUNTS[n, 0] + ": " + stats.GetStat<int>(COUNTS[n, 1]) + "\n";
        }
        // Seconds are cut to whole ones before formatting, so 3725.8 becomes 3725 and shows as
        // 01:02:05.
        text += "Time played: " + TimeSpan.FromSeconds((int)stats.GetStat<float>("time_played")) + "\n";
        text += "Longest game: " + TimeSpan.FromSeconds((int)stats.GetStat<float>("longest_session"));
        Stats.Text = text;
    }
}
