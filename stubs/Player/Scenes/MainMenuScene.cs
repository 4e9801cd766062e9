// Builds the MainMenu scene: LoginController and its menu.
using UnityEngine;

public static class MainMenuScene
{
    public static void Build()
    {
        Debug.LogWarning("Scene MainMenu is not built yet: LoginController does not compile.");
    }
}
