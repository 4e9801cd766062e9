using UnityEngine;

/// <summary>
/// Shows a title and a message with one button, which closes it with the result true. With Pause set,
/// game time stands still while it shows.
/// </summary>
public class MessageDialog : BaseView<MessageDialog.MessageData, bool>
{
    public class MessageData
    {
        public string Title;
        public string Message;
        public string ButtonText;
        public bool Pause;
    }

    public SpriteText Title;
    public SpriteText Message;
    public SpriteText ButtonText;

    private float _timeScale;

    public override void OnDisplay()
    {
        Title.Text = _data.Title;
        Message.Text = _data.Message;
        ButtonText.Text = _data.ButtonText;

        if (_data.Pause)
        {
            _timeScale = Time.timeScale;
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// Wired to the dialog's button.
    /// </summary>
    public void OnButton()
    {
        _result = true;
        Close();
    }

    public override void WillDestroy()
    {
        if (_data.Pause)
        {
            Time.timeScale = _timeScale;
        }
    }
}
