/*
 * Score service subclass that sets the default board and id format on wake. It reports each score
 * both to the app server and to every connected network.
 */
using ClientSDK.Renrevel;

public class JalvoZa : BaseJalvoZa<ServerMessage, Account>
{
	public override void Awake ()
	{
	    base.Awake();
        
	    BaseJalvoZa<ServerMessage, Account>.DEFAULT_SCOREBOARD = "com.fentario.zombiens.survival";
        BaseJalvoZa<ServerMessage, Account>.ScoreboardIdFormat = "com.fentario.zombiens.{0}";
    }
    
    public override void ReportScore(string boardId, int score)
    {
        // The server receives the short id as given; only the networks receive the expanded one.
        _appClient.ReportScore(boardId, score);

        // With the id "survival", the expanded id is "com.fentario.zombiens.survival".
        boardId = string.Format(BaseJalvoZa<ServerMessage, Account>.ScoreboardIdFormat, boardId);
        foreach (var network in Networks.Values)
        {
            network.ReportScore(boardId, score);
        }
    }
}
