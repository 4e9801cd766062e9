using System.Collections;
using ClientSDK.Renrevel;

/// <summary>
/// Shows a leaderboard's scores, fetched from the server when it opens. The input is the board's id:
/// "survival", or the day's id for the daily challenge.
/// </summary>
public class LeaderboardsDialog : BaseView<string, bool>
{
    public SpriteText Title;
    public SpriteText Scores;

    public override void OnDisplay()
    {
        Title.Text = _data == "survival" ? "Survival" : "Daily Challenge";
        Scores.Text = "Loading...";
        StartCoroutine(LoadScores());
    }

    private IEnumerator LoadScores()
    {
        yield return WaitFor(AppController.AppClient.GetScores(_data));

        LeaderboardScore[] scores = null;
        if (AppController.AppClient.Leaderboards != null)
        {
            AppController.AppClient.Leaderboards.TryGetValue(_data, out scores);
        }
        if (scores == null || scores.Length == 0)
        {
            Scores.Text = "No scores yet";
            yield break;
        }

        string text = string.Empty;
        for (int n = 0; n < scores.Length; n++)
        {
            text += (n > 0 ? "\n" : string.Empty) + (n + 1) + ". " + scores[n].Name + "  " + scores[n].Score;
        }
        Scores.Text = text;
    }
}
