using UnityEngine;
using System.Collections;

/// <summary>
/// Shows a loading screen, then tries to load the Launch level. If that load finishes and control
/// returns here, the level was not available, so the screen shows a message and loads it again.
/// </summary>
public class AndroidObbController : MonoBehaviour {

    AsyncOperation load_op;
    public SpriteText Label;

    //on load
    public IEnumerator Start()
    {
        //load the level in the background from the patched path
        load_op = Application.LoadLevelAsync("Launch");
        //wait for longer than the level to load, this doesn't stop the level from loading
        yield return load_op;

        //gets to here if the level does not exist (force restart as the last call failed)
        ClientSDK.Utils.Logger.Log("SplashController.Start() - Level load failed, starting download...");

        //now we wait for something to happen
        StartCoroutine( "CycleMessage" );

        yield return StartCoroutine( "DownloadGame" );
    }

    IEnumerator CycleMessage()
    {
        int dot = 1;

        while ( true )
        {
            // The number of dots cycles one, two, three every 0.75 seconds while the coroutine runs.
            Label.Text = "Downloading Content" + new string( '.', dot );
            dot = dot % 3 + 1;

            yield return new WaitForSeconds(0.75f);
        }

    }

    /// <summary>
    /// Waits one frame before asking for Launch again.
    /// </summary>
    IEnumerator DownloadGame()
    {
        yield return null;
        Application.LoadLevel("Launch");
    }
}
