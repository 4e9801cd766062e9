/// <summary>
/// Shows the results of the game just ended, with the records it set. Nothing waits on it, so
/// however it closes (with true from its Continue button), it takes the player back to the main
/// menu.
/// </summary>
public class GameOverDialog : BaseView<GameSessionData, bool>
{
    public SpriteText Score;
    public SpriteText Waves;

    public override void OnDisplay()
    {
        Score.Text = "Score: " + _data.Score + (_data.NewHighScore ? "  New high score!" : string.Empty);
        Waves.Text = "Waves: " + _data.Waves + (_data.NewWavesRecord ? "  New record!" : string.Empty);
    }

    /// <summary>
    /// Wired to the Continue button.
    /// </summary>
    public void Continue()
    {
        _result = true;
        Close();
    }

    public override void WillDestroy()
    {
        SceneTransition.LoadScene(Scenes.MainMenu);
    }
}
