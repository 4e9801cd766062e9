using System;
using System.Collections;
using System.Linq;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

/// <summary>
/// The main menu's board of today's daily challenge: the best scores on the day's leaderboard, one
/// row each, best first; rows without a score stay empty.
/// </summary>
public class DailyChallengeLeaders : BaseScript
{
    public SpriteText[] Rows;

    public void Load()
    {
        StartCoroutine(LoadScores());
    }

    private IEnumerator LoadScores()
    {
        // The daily challenge's board is named after the day's seed (see GameController.SetGameMode).
        DateTime today = DateUtils.ServerTime;
        string id = (today.Year * (today.DayOfYear + 1)).ToString();

        yield return WaitFor(AppController.AppClient.GetScores(id));

        LeaderboardScore[] scores = null;
        if (AppController.AppClient.Leaderboards != null)
        {
            AppController.AppClient.Leaderboards.TryGetValue(id, out scores);
        }
        LeaderboardScore[] best = scores == null ? new LeaderboardScore[0] : scores.OrderByDescending(s => s.Score).ToArray();

        for (int i = 0; i < Rows.Length; i++)
        {
            Rows[i].Text = i < best.Length ? (i + 1) + ". " + best[i].Name + "  " + best[i].Score : string.Empty;
        }
    }
}
