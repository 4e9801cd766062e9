// Builds the studio scene: GameController and the level.
using UnityEngine;

public static class StudioScene
{
    public static void Build()
    {
        Debug.LogWarning("Scene studio is not built yet: GameController does not compile.");
    }
}
