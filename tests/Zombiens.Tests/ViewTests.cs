/*
 * Tests DialogManager and UIButton by stepping engine frames. LoadDialogManager builds a UIManager
 * before fetching DialogManager.Instance. Message opens a message dialog and starts a coroutine on
 * the manager that records "text=result" in _ended when the dialog's routine finishes. Shown reads
 * the text of the dialog on screen. The asserts check the order dialogs show and end in, the
 * screen dimming, time scale and cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ViewTests : EngineTest
{
    /// <summary>
    /// Entries are added in the order the dialogs' routines end, which the asserts compare against.
    /// </summary>
    private readonly List<string> _ended = new List<string>();
    private DialogManager _manager;

    /// <summary>The Dialog Manager prefab, loaded as DialogManager.Instance loads it, beside the scene's UIManager.</summary>
    private void LoadDialogManager()
    {
        new GameObject("UI").AddComponent<UIManager>();
        _manager = DialogManager.Instance;
    }

    /// <summary>Opens a message dialog as the game does, and notes "text=result" in _ended once its tracker's routine ends.</summary>
    private void Message(string text, bool pause = false)
    {
        var data = new MessageDialog.MessageData { Title = "Note", Message = text, ButtonText = "Okay", Pause = pause };
        var tracker = DialogManager.Instance.Display<MessageDialog.MessageData, bool>(DialogManagerViews.MESSAGE_DIALOG, data);
        IEnumerator Wait()
        {
            // Waits on the dialog's routine inside the coroutine, so Output is read only once it
            // has ended.
            yield return tracker.Routine;
            _ended.Add(text + "=" + tracker.Output);
        }
        _manager.StartCoroutine(Wait());
    }

    private static string Shown()
    {
        var view = DialogManager.Instance.CurrentView as MessageDialog;
        // Null when nothing is shown or the shown view is not a MessageDialog.
        return view == null ? null : view.Message.Text;
    }

    [Fact]
    public void DialogShowsItsInputDimsTheScreenAndHandsBackWhatItsButtonChose()
    {
        LoadDialogManager();
        Message("Welcome", true);
        EngineLoop.Frames(2);

        Assert.Equal("Welcome", Shown());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(_manager.ClickBlocker.gameObject.activeSelf && _manager.ClickCatcher.gameObject.activeSelf);
        // The manager's camera must be the UIManager's first ui camera while a dialog is up, and
        // the list must be empty once the dialog closes.
        Assert.Same(_manager.ViewCamera, Object.FindObjectOfType<UIManager>().uiCameras[0].camera);

        EngineLoop.Frames(30);
        Assert.Equal(0.5f, _manager.ClickBlocker.color.a);
        ScreenCommands.Press(new[] { "Ok" });
        EngineLoop.Frames(40);

        Assert.Equal(new[] { "Welcome=True" }, _ended);
        Assert.Null(DialogManager.Instance.CurrentView);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(_manager.ClickBlocker.gameObject.activeSelf || _manager.ClickCatcher.gameObject.activeSelf);
        Assert.Empty(Object.FindObjectOfType<UIManager>().uiCameras);
        Assert.Empty(Object.FindObjectsOfType<MessageDialog>());
    }

    [Fact]
    public void TwoDialogsShowOneAfterTheOtherAndClearEndsOneNeverShown()
    {
        LoadDialogManager();
        Message("first");
        Message("second");
        EngineLoop.Frames(2);
        Assert.Equal("first", Shown());

        // Pressing the ClickCatcher dismisses the first dialog with false and shows the queued
        // second one.
        ScreenCommands.Press(new[] { "ClickCatcher" });
        EngineLoop.Frames(2);
        Assert.Equal("second", Shown());

        ScreenCommands.Press(new[] { "Ok" });
        Message("third");
        Message("never shown");
        EngineLoop.Frames(2);
        Assert.Equal("third", Shown());

        // Clear ends the shown dialog and the queued one that never showed, both with false.
        DialogManager.Instance.Clear();
        EngineLoop.Frames(3);
        Assert.Equal(new[] { "first=False", "second=True", "third=False", "never shown=False" }, _ended);
        Assert.Null(GameObject.Find("View Stack"));
        Assert.Empty(Object.FindObjectsOfType<MessageDialog>());
        // Four transforms remain: the manager's own and three children, with the view stack gone.
        Assert.Equal(4, _manager.GetComponentsInChildren<Transform>(true).Length);
    }

    [Fact]
    public void ButtonShrinksWhilePressedAndComesBackStillPulsingWhileTimeStandsStill()
    {
        var button = new GameObject("Pause").AddComponent<UIButton>();
        button.Color = new Color(0.4f, 0.4f, 0.4f, 1f);
        var handler = button.gameObject.AddComponent<ButtonHandler>();
        EngineLoop.Frames(1);
        handler.PulseButton();
        // Time is stopped after pulsing starts, so the press, release and pulse below must all run
        // while timeScale is 0.
        Time.timeScale = 0;

        var ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
        button.OnInput(ref ptr);
        EngineLoop.Frames(12);
        Assert.Equal(0.9f, button.transform.localScale.x, 3);

        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        button.OnInput(ref ptr);
        EngineLoop.Frames(3);
        Assert.InRange(button.transform.localScale.x, 0.91f, 0.99f);
        EngineLoop.Frames(9);
        Assert.Equal(1f, button.transform.localScale.x, 3);
        EngineLoop.Frames(30);
        // The red channel has moved off 0.4 into this range, so the pulse still changes the colour
        // with time stopped.
        Assert.InRange(button.Color.r, 0.42f, 0.5f);
    }
}
