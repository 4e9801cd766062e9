using UnityEngine;

/// <summary>
/// Moves between the game's scenes. Leaving a paused game comes through here, so time runs again in
/// the scene that loads.
/// </summary>
public static class SceneTransition
{
    public static void LoadScene(Scenes scene)
    {
        Time.timeScale = 1;
        Application.LoadLevel(scene.ToString());
    }
}
