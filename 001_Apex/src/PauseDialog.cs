/// <summary>
/// Shown while the game is paused (time scale 0). Its buttons answer Resume, Restart or Quit; a tap
/// outside it resumes.
/// </summary>
public class PauseDialog : BaseView<bool, PauseDialog.Response>
{
    public enum Response
    {
        RESUME,
        RESTART,
        QUIT,
    }

    /// <summary>
    /// Wired to the Resume button.
    /// </summary>
    public void Resume()
    {
        Answer(Response.RESUME);
    }

    /// <summary>
    /// Wired to the Restart button.
    /// </summary>
    public void Restart()
    {
        Answer(Response.RESTART);
    }

    /// <summary>
    /// Wired to the Quit button.
    /// </summary>
    public void Quit()
    {
        Answer(Response.QUIT);
    }

    private void Answer(Response response)
    {
        _result = response;
        Close();
    }
}
