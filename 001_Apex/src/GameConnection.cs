/*
 * Holds a player's wave record and the game's web connection.
 */
using ClientSDK.Renrevel;

public class ZombienFriendData
{
    public int MostWaves;
}

public class GameConnection : WWWConnection<ServerMessage, Account>
{
    public GameConnection() : base()
    {
        
    }
}
