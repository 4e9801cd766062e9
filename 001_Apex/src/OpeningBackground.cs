using System.Collections;
using UnityEngine;

/// <summary>
/// The main menu's backdrop. The first time the menu is shown its layers (the children of this
/// object, inactive in the scene) come in one after another; later calls find them in place.
/// </summary>
public class OpeningBackground : MonoBehaviour
{
    public float LayerDelay = 0.3f;

    private bool _played;

    public IEnumerator Intro()
    {
        if (_played)
        {
            yield break;
        }
        _played = true;

        foreach (Transform layer in transform)
        {
            layer.gameObject.SetActive(true);
            yield return new WaitForSeconds(LayerDelay);
        }
    }
}
