// The scenes the game loads (Scenes: Launch, MainMenu, studio). Unity built them from scene files; here
// each has a small builder class that makes the scene's objects with the game's components and the
// inspector values the code reads.
using UnityEngine;

public static class SceneBuilders
{
    /// <summary>Hands each scene's builder to the engine, under its name and build index, for Application.LoadLevel.</summary>
    public static void Register()
    {
        EngineLoop.RegisterScene(Scenes.Launch.ToString(), (int)Scenes.Launch, LaunchScene.Build);
        EngineLoop.RegisterScene(Scenes.MainMenu.ToString(), (int)Scenes.MainMenu, MainMenuScene.Build);
        EngineLoop.RegisterScene(Scenes.studio.ToString(), (int)Scenes.studio, StudioScene.Build);
        EngineLoop.RegisterScene(AndroidObbScene.Name, 4, AndroidObbScene.Build);
        EngineLoop.RegisterScene(TestScene.Name, 5, TestScene.Build);
        EngineLoop.RegisterScene(IntroScene.Name, 6, IntroScene.Build);
        EngineLoop.RegisterScene(QuavivoScene.Name, 7, QuavivoScene.Build);
    }
}
