/*
 * Wraps the SDK application client for this game, passing the current account's auth token to
 * message, leaderboard and score calls. Accepting messages gathers the given messages' ids into
 * one request. Reporting a score builds an entry from the player's alias and wave stat, adds any
 * scores saved locally after earlier failed reports, clears that store on success and appends the
 * score to it on failure. Fetched leaderboards are cached by name. The constructor hooks a global
 * error handler that runs one re-authentication at a time on unauthorized responses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using JsonFx.Json;

/// <summary>
/// Helper class to encapsulate misc settings and control custom flows for the app controller
/// </summary>
public class GameAppClient : ApplicationClient<ServerMessage, Account, FriendData>
{
    public static readonly string GLOBAL_LEADERBOARD_ID = "score_leaderboard";
    /// <summary>
    /// Local storage key for scores from failed reports, kept as a map from leaderboard id to an
    /// array of scores.
    /// </summary>
    private const string PENDING_SCORES_KEY = "pendingScoresKey";

    /// <summary>
    /// Stays null until the first successful GetScores; later fetches overwrite only the boards
    /// they return.
    /// </summary>
    public Dictionary<string, LeaderboardScore[]> Leaderboards;

    public GameAppClient(GameConnection conn) :
        base(conn)
    {
        // Every API error on this connection reaches OnAPIError, which drives automatic
        // re-authentication.
        conn.SetGlobalErrorCallback(OnAPIError);
    }

    #region Messages

    public IAsyncAPICall<Account,Responses.GetMessagesResponse> GetMessages(Action<Responses.GetMessagesResponse> callback)
    {
        return base.GetMessages(Account.Instance.AuthToken, callback);
    }

    public IAsyncOp AcceptMessage(ServerMessage message)
    {
        // The single message goes into a one-element array so both paths build the request the
        // same way.
        return AcceptMessages(new ServerMessage[] { message });
    }

    public IAsyncOp AcceptMessages(ServerMessage[] messages)
    {
        Logger.Log("AcceptMessages");

        ApplicationClient<ServerMessage, Account, FriendData>.Requests.AcceptMessagesRequest request =
            new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AcceptMessagesRequest();

        List<string> messageIds = new List<string>();

        foreach (ServerMessage message in messages)
        {
            messageIds.Add(message.Id);
        }

        request.MessageIds = messageIds.ToArray();

        return base.AcceptMessages(request, Account.Instance.AuthToken, OnAcceptedMessages);
    }

    public void OnAcceptedMessages(Responses.AcceptMessagesResponse response)
    {
        
    }

    #endregion

    #region Leaderboards

    public IAsyncOp GetScores(string leaderboardId, LeaderboardFilter filter = LeaderboardFilter.global)
    {
        return GetScores(Account.Instance.AuthToken, leaderboardId, filter, response =>
            {
                Logger.Log("GetScores Success!");
                // The cache is created on first success, so readers must handle null before any
                // fetch completes.
                if (Leaderboards == null)
                {
                    Leaderboards = new Dictionary<string, LeaderboardScore[]>();
                }

                foreach (var board in response.Leaderboards)
                {
                    Leaderboards[board.Name] = board.Scores;
                }
            }, 
            error =>
            {
                Logger.Log("GetScores Failure: " + error.Message);
            });
    }

    public override IAsyncOp ReportScore(string leaderboardId, int score)
    {
        Requests.LeaderboardRequest request = new Requests.LeaderboardRequest();
        LeaderboardEntry<FriendData> entry = new LeaderboardEntry<FriendData>();
        entry.Name = Account.Instance.PublicData.Alias;
        entry.Score = score;

        int mostWaves = 0;
        // The survival board reads the "most_waves" stat; any other id X reads "X_waves", e.g.
        // "bonus" reads "bonus_waves".
        if (leaderboardId == "survival")
        {
            mostWaves = Account.Instance.PublicData.Stats.GetStat<int>("most_waves");
        }
        else
        {
            mostWaves = Account.Instance.PublicData.Stats.GetStat<int>(leaderboardId + "_waves");
        }
        entry.Data = new FriendData() { Name = Account.Instance.PublicData.Alias};

        // The wave count travels as extra data inside the entry's FriendData.
        ZombienFriendData friendData = new ZombienFriendData();
        friendData.MostWaves = mostWaves;

        entry.Data.SetData(friendData);

        request.Leaderboards = new Dictionary<string, LeaderboardEntry<FriendData>[]>();
        request.Leaderboards[leaderboardId] = new LeaderboardEntry<FriendData>[] { entry };

        // Add pending scores
        var scores = GetPendingScores();
        if (scores != null)
        {
            foreach (var kvp in scores)
            {
                var board = new List<LeaderboardEntry<FriendData>>();
                // The array built here replaces the one set above for this board, so the current
                // entry goes first to keep it in the request.
                if (kvp.Key == leaderboardId)
                {
                    board.Add(entry);
                }

                foreach (var val in kvp.Value)
                {
                    LeaderboardEntry<FriendData> pendingEntry =
                        new LeaderboardEntry<FriendData>()
                            {Name = Account.Instance.PublicData.Alias, Score = val};

                    board.Add(pendingEntry);
                }

                request.Leaderboards[kvp.Key] = board.ToArray();
            }
        }

        // Success clears every pending score. Failure appends only this score, and earlier pending
        // ones stay because clearing never ran; e.g. pending {"survival":[120]}, a failed report
        // of 150 gives {"survival":[120,150]}, and the next report sends both plus its own entry.
        return ReportScores(request, Account.Instance.AuthToken,
            response =>
            {
                Logger.Log("Leaderboard Update Success!");
                ClearPendingScores();
            },
            error =>
            {
                Logger.Log("Leaderboard Update Fail!");
                StorePendingScore(leaderboardId, score);
            });
    }

    /// <summary>
    /// Loads the whole pending map, appends one score to its board, and writes the whole map back.
    /// </summary>
    private void StorePendingScore(string leaderboardId, int score)
    {
        var pendingScores = new Dictionary<string, int[]>();

        if (LocalStorage.Instance.HasKey(PENDING_SCORES_KEY))
        {
            pendingScores = LocalStorage.Instance.LoadObject<Dictionary<string, int[]>>(PENDING_SCORES_KEY);
        }

        // Covers a null result from loading as well as a missing key.
        if (pendingScores == null)
            pendingScores = new Dictionary<string, int[]>();

        var scoreList = new List<int>();
        if(pendingScores.ContainsKey(leaderboardId) && pendingScores[leaderboardId] != null)
        {
            scoreList = pendingScores[leaderboardId].ToList();
        }
        scoreList.Add(score);

        pendingScores[leaderboardId] = scoreList.ToArray();

        LocalStorage.Instance.StoreObject(PENDING_SCORES_KEY, pendingScores);
    }

    private Dictionary<string,int[]> GetPendingScores()
    {
        var pendingScores = new Dictionary<string, int[]>();

        if (LocalStorage.Instance.HasKey(PENDING_SCORES_KEY))
        {
            pendingScores = LocalStorage.Instance.LoadObject<Dictionary<string, int[]>>(PENDING_SCORES_KEY);
        }

        return pendingScores;
    }

    private void ClearPendingScores()
    {
        // Deleting the key drops pending scores for all boards at once.
        LocalStorage.Instance.DeleteKey(PENDING_SCORES_KEY);
    }
    #endregion

    #region ErrorHandling

    /// <summary>
    /// Set while a re-authentication is running, so further unauthorized errors don't start
    /// another; both callbacks reset it.
    /// </summary>
    private bool retrying = false;

    /// <summary>
    /// Handle errors that come from the server
    /// </summary>
    private bool OnAPIError(APIError error)
    {
        // Only unauthorized errors trigger re-authentication, and only when an account with
        // providers exists.
        if (error.StatusCode == ErrorStatusCode.UNAUTHORIZED && !retrying && Account.Instance != null && Account.Instance.Providers != null)
        {
            retrying = true;
            Logger.Log("OnAPIError: trying to authenticate");

            Requests.AuthenticationRequest request = new Requests.AuthenticationRequest()
            {
                Providers = BaseJalvoZa<ServerMessage, Account>.Instance.GetProviderList()
            };

            Authenticate(request,
                response =>
                {
                    Logger.Log("Reauth success!");
                    // Later calls read Account.Instance.AuthToken, so they pick up the new token.
                    Account.Instance.AuthToken = response.Account.AuthToken;
                    retrying = false;
                }, err =>
                {
                    Logger.LogWarning("Reauth fail: " + err);
                    retrying = false;
                });

            return false;
        }

        return false;
    }

        #endregion
}
