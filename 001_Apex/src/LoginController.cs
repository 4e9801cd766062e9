#define EARLY_OUT
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class LoginController : BaseScript
{
    public enum LoginModes
    {
        PLAY,
        LOADING,
    }

    // UI state elements
    public GameObject LoggedInUI;
    public GameObject LoadingUI;
    public GameObject FacebookButton;

    public GameObject CharacterSelection;
    public UIStateToggleBtn CharacterHead;

    public SpriteText Alias;
    public GameObject AliasEdit;

    public DailyChallengeLeaders DailyChallengeDisplay;

    public OpeningBackground Background;

    public EZScreenPlacement[] Anchors;

    // Pending provider switch
    public static ProviderType? PendingProviderSwitch { get; set; }

    public static bool HasSwitchedCredentials { get; set; }

    public void Awake()
    {
        bool soundFxOn = (PlayerPrefs.GetInt("zombiensSoundFxOn", 1) == 1);
        SoundManager.MuteSFX(!soundFxOn);

        bool musicOn = (PlayerPrefs.GetInt("zombiensMusicOn", 1) == 1);
        SoundManager.MuteMusic(!musicOn);

        ScreenSizeMonitor.OnScreenSizeChanged += OnScreenSizeChanged;
    }

    private void OnScreenSizeChanged()
    {
        foreach (var anchor in Anchors)
        {
            anchor.UpdateCamera();
        }
    }

	/// Use this for initialization
	public void Start () 
    {
        SetUpMode(LoginModes.LOADING);
        CharacterHead.controlIsEnabled = false;
        CharacterSelection.SetActive(false);
        Alias.gameObject.SetActive(false);

        Debug.Log("*** OnStart() PendingProviderSwitch = "+PendingProviderSwitch);

        // handle switching provider credentials
        if (PendingProviderSwitch.HasValue)
        {
            StartCoroutine(SwitchProvider());
            return;
        }

        if (Account.Instance == null)
        {
            StartCoroutine(InitPlayerState());
        }
        else
        {
            SetUpMode(LoginModes.PLAY);
        }
	}

    private void SetUpMode(LoginModes loginMode)
    {
        if (loginMode == LoginModes.LOADING)
        {
            LoadingUI.SetActive(true);
            LoggedInUI.SetActive(false);
        }
        else
        {
            StartCoroutine(Background.Intro());
            
            LoadingUI.SetActive(false);
            LoggedInUI.SetActive(true);

            if (Account.Instance != null && !String.IsNullOrEmpty(Account.Instance.PublicData.HeroId))
            {
                CharacterSelection.SetActive(true);
                CharacterHead.SetToggleState(Account.Instance.PublicData.HeroId);
            }
            else
            {
                CharacterSelection.SetActive(false);
            }

            Alias.gameObject.SetActive(true);
            Alias.Text = Color.white + "Playing as " + new Color(0.93f, 0.776f, 0.243f) + Account.Instance.PublicData.Alias;
            AliasEdit.gameObject.SetActive(!Account.Instance.PrivateData.AliasSet);

            FacebookButton.SetActive(false);

            DailyChallengeDisplay.Load();

            Tutorial.Instance.Init();
            Tutorial.Instance.Refresh();
        }
    }

    private IEnumerator SwitchProvider()
    {
        Debug.Log("*** LoginController.SwitchProvider()");

        Account.Reset();
        HasSwitchedCredentials = true;
        
        BaseJalvoZa<ServerMessage, Account>.Instance.ClearNetworks();

        yield return StartCoroutine(ConnectUser(PendingProviderSwitch.Value));
    }

    #if EARLY_OUT
    private IEnumerator InitPlayerState() 
    { 
        Debug.Log("**** LoginController.InitPlayerState()");


        var loadResult = new AsyncRoutine<Account>(Account.Load());
        
        yield return StartAndWaitFor(loadResult);

        if (loadResult.Value != null)
        {
            Debug.Log("LoginController.InitPlayerState(): Local account found.");
            StartCoroutine(BaseJalvoZa<ServerMessage, Account>.Instance.RefreshConnections());
            yield return null;
            BaseJalvoZa<ServerMessage, Account>.Instance.GetFriends();
        }
        else
        {
            Debug.Log("LoginController.InitPlayerState(): No local account found.");
            if (Account.Instance != null)
            {
                yield return StartCoroutine(BaseJalvoZa<ServerMessage, Account>.Instance.Refresh(ProviderType.Facebook));
            }
            else
            {
                LocalNotificationRegistry.ScheduleNewUserDailies();
            }
        }

        yield return StartCoroutine(FinalizeLogin());

        if (Account.Instance != null && !BaseJalvoZa<ServerMessage, Account>.Instance.IsConnected(ProviderType.GAME_CENTER))
        {
            yield return StartAndWaitFor(BaseJalvoZa<ServerMessage, Account>.Instance.Authenticate(ProviderType.GAME_CENTER, false));
        }

        // All user data should have been loaded at this point
        SetUpMode(LoginModes.PLAY);

    }
    #endif

    public void Play()
    {
        if (Tutorial.Instance.HasSeenTutorial)
        {
            GameController.SetGameMode(GameController.GameMode.SURVIVAL);
        }
        else
        {
            GameController.SetGameMode(GameController.GameMode.TUTORIAL);
        }

        SoundManager.PlaySFX("General_Menu_Button_Positive");
        StartCoroutine(StartGame());
    }

    public void PlayDaily()
    {
        if (Tutorial.Instance.HasSeenTutorial)
        {
            GameController.SetGameMode(GameController.GameMode.DAILY_CHALLENGE);
        }
        else
        {
            GameController.SetGameMode(GameController.GameMode.TUTORIAL);
        }

        SoundManager.PlaySFX("General_Menu_Button_Positive");
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        if (string.IsNullOrEmpty(Account.Instance.PublicData.HeroId))
        {
            ViewTracker<String, String> dialog = DialogManager.Instance.Display<String,String>(DialogManagerViews.CHARACTER_SELECTION_DIALOG, null);

            yield return dialog.Routine;

            Account.Instance.PublicData.HeroId = dialog.Output;

            Account.SaveLocal();
        }

        SceneTransition.LoadScene(Scenes.studio);
    }

    public void Connect()
    {
        StartCoroutine(ConnectUser(ProviderType.Facebook));
    }

    public void Settings()
    {
        StartCoroutine(SettingsCo());
    }
    
    private IEnumerator SettingsCo()
    {
        SoundManager.PlaySFX("General_Menu_Button_Positive");
        ViewTracker<bool, bool> dialog = DialogManager.Instance.Display<bool, bool>(DialogManagerViews.SETTINGS_DIALOG, true);

        yield return dialog.Routine;

        SetUpMode(LoginModes.PLAY);
    }

    public void SurvivalLeaderboards()
    {
        DialogManager.Instance.Display<string, bool>(DialogManagerViews.LEADERBOARDS_DIALOG, "survival");
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }

    public void DailyLeaderboards()
    {
        DateTime today = DateUtils.ServerTime;
        string id = (today.Year * (today.DayOfYear + 1)).ToString();

        DialogManager.Instance.Display<string, bool>(DialogManagerViews.LEADERBOARDS_DIALOG, id);
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }

    public void Achievements()
    {
        DialogManager.Instance.Display<bool, bool>(DialogManagerViews.ACHIEVEMENTS_DIALOG, true);
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }
    
    public void ShowCharacterSelection()
    {
        StartCoroutine(CharacterSelectionCo());
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }

    public void Stats()
    {
        DialogManager.Instance.Display<bool, bool>(DialogManagerViews.STATS_DIALOG, true);
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }

    public void Enemies()
    {
        ZombienInfoDialog.CharacterInfoData data = new ZombienInfoDialog.CharacterInfoData();
        data.Id = string.Empty;
        data.Type = ZombienInfoDialog.DialogType.ZOMBIEN;

        DialogManager.Instance.Display<ZombienInfoDialog.CharacterInfoData, string>(DialogManagerViews.ZOMBIEN_INFO_DIALOG, data);
        SoundManager.PlaySFX("General_Menu_Button_Positive");
    }

    private IEnumerator CharacterSelectionCo()
    {
        ViewTracker<String, String> dialog = DialogManager.Instance.Display<String, String>(DialogManagerViews.CHARACTER_SELECTION_DIALOG, Account.Instance.PublicData.HeroId);

        yield return dialog.Routine;

        Account.Instance.PublicData.HeroId = dialog.Output;
        CharacterHead.SetToggleState(Account.Instance.PublicData.HeroId);

        Account.SaveLocal();
        AccountManager.SaveAccountServerImmediate();
    }

    private IEnumerator FinalizeLogin()
    {
		if (Account.Instance == null)
		{
            yield return WaitFor(BaseJalvoZa<ServerMessage, Account>.Instance.CreateAccount());
		
            List<AchievementSpec> specs = DataCache.Find<AchievementSpec>().ToList();
            foreach (AchievementSpec spec in specs)
            {
                Account.Instance.PublicData.AchievementLog.AddRecord(spec);
            }
        }
        else
        {
            yield return StartCoroutine(BaseJalvoZa<ServerMessage, Account>.Instance.Refresh(ProviderType.Facebook));
        }

        if (Account.Instance == null)
        {
            Debug.LogError("Account instance was null when attempting to enter game!");
            yield break;
        }

        Analytics.TrackLogin();

        Account.Instance.DataVersion = AppController.Instance.DataVersion;

        Account.Instance.PrivateData.IsRegistered = true;
        Account.Instance.PrivateData.SessionTracker.RecordNewSession();

        AccountManager.SaveAccountServerImmediate();

        PlayerPrefs.SetString(AppController.LANGUAGE_KEY, Localization.CurrentLanguage.Key);
        PlayerPrefs.Save();

		AccountManager.ScheduledSavesEnabled = true;
        
    }

    private IEnumerator ConnectUser(ProviderType pType)
    {
        Debug.Log("******** ConnectUser");

        // Minor delay to be sure persistent facebook dialogs are dealt with
        yield return StartCoroutine(WaitForTime.Seconds(0.1f));

		var call = new AsyncRoutine<BaseJalvoZa<ServerMessage, Account>.AuthenticationStatus>(BaseJalvoZa<ServerMessage, Account>.Instance.Authenticate(pType, true));
        
        yield return StartCoroutine(call);

        if (call.Value != BaseJalvoZa<ServerMessage, Account>.AuthenticationStatus.CONFLICT_SWITCH)
        {
            PendingProviderSwitch = null;

            SetUpMode(LoginModes.PLAY);
        }
    }

    private void OnCancelConnect()
    {
        SetUpMode(LoginModes.PLAY);
    }
}
