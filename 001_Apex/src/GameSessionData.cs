/// <summary>
/// The results of a finished game, for the game over dialog.
/// </summary>
public class GameSessionData
{
    public int Score;
    public int Waves;
    public bool NewHighScore;
    public bool NewWavesRecord;
}
