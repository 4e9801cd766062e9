using System.Collections;
using UnityEngine;

/// <summary>
/// The logo screen that the Launch scene shows once while the app starts; Done turns true when it
/// has been up for Duration seconds, and AppController then loads the main menu.
/// </summary>
public class IntroSequence : BaseScript
{
    public float Duration = 2f;

    public bool Done { get; private set; }

    public IEnumerator Start()
    {
        yield return new WaitForSeconds(Duration);
        Done = true;
    }
}
