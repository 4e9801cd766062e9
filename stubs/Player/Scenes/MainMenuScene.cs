// Builds the MainMenu scene as the scene held it: LoginController with the objects its fields name (the
// logged-in menu and its buttons wired to LoginController's methods, with ButtonHandler's press feel, the
// loading note, the Facebook button, the character head, the alias and its edit mark, the daily challenge
// board, the backdrop and the screen anchors), and the scene's UIManager that dialogs put their camera in.
using UnityEngine;

public static class MainMenuScene
{
    private const int DailyRows = 5;

    public static void Build()
    {
        new GameObject("UI").AddComponent<UIManager>();

        var login = new GameObject("Login").AddComponent<LoginController>();

        login.LoadingUI = Child(login.gameObject, "LoadingUI");
        Child(login.LoadingUI, "Loading").AddComponent<SpriteText>().Text = "Loading...";

        login.LoggedInUI = Child(login.gameObject, "LoggedInUI");
        foreach (var method in new[] { "Play", "PlayDaily", "Settings", "SurvivalLeaderboards", "DailyLeaderboards", "Achievements", "Stats", "Enemies" })
        {
            var button = Button<UIButton>(login.LoggedInUI, method, login, method);
            button.gameObject.AddComponent<BoxCollider>();
            button.gameObject.AddComponent<ButtonHandler>();
        }
        login.FacebookButton = Button<UIButton>(login.LoggedInUI, "FacebookButton", login, "Connect").gameObject;

        login.CharacterSelection = Child(login.LoggedInUI, "CharacterSelection");
        login.CharacterHead = Button<UIStateToggleBtn>(login.CharacterSelection, "CharacterHead", login, "ShowCharacterSelection");

        login.Alias = Child(login.LoggedInUI, "Alias").AddComponent<SpriteText>();
        login.AliasEdit = Child(login.LoggedInUI, "AliasEdit");

        login.DailyChallengeDisplay = Child(login.LoggedInUI, "DailyChallenge").AddComponent<DailyChallengeLeaders>();
        login.DailyChallengeDisplay.Rows = new SpriteText[DailyRows];
        for (int i = 0; i < DailyRows; i++)
        {
            login.DailyChallengeDisplay.Rows[i] = Child(login.DailyChallengeDisplay.gameObject, "Row" + (i + 1)).AddComponent<SpriteText>();
        }

        login.Background = new GameObject("Background").AddComponent<OpeningBackground>();
        foreach (var layer in new[] { "Sky", "Skyline", "Street" })
        {
            Child(login.Background.gameObject, layer).SetActive(false);
        }

        login.Anchors = new[]
        {
            Child(login.LoggedInUI, "TopAnchor").AddComponent<EZScreenPlacement>(),
            Child(login.LoggedInUI, "BottomAnchor").AddComponent<EZScreenPlacement>()
        };
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>A button whose tap calls the method of the script, as the inspector wired it.</summary>
    private static T Button<T>(GameObject parent, string name, MonoBehaviour script, string method) where T : AutoSpriteControlBase
    {
        var button = Child(parent, name).AddComponent<T>();
        button.scriptWithMethodToInvoke = script;
        button.methodToInvoke = method;
        return button;
    }
}
