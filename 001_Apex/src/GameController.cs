/*
 * Runs one game session from scene start to game over. The static SetGameMode is called before the
 * scene loads and leaves a pending seed. Start uses that seed to seed GameRnd and name the
 * leaderboard, then clears it; a zero seed means the survival leaderboard. Start then builds the
 * rooms, the player, the allowed hero roster, the starting party and the waves, and subscribes to
 * HeroManager's death events. Update adds up unpaused play time until the player's death runs
 * DelayedGameOver, which folds the session into the account's lifetime stats, reports the score
 * and opens the results dialog.
 */
using UnityEngine;
using System;
using System.Linq;
using ClientSDK.Renrevel;
using System.Collections;

public class GameController : MonoSingleton<GameController>
{
    public enum GameMode
    {
        SURVIVAL, DAILY_CHALLENGE, TUTORIAL
    }

    /// <summary>
    /// Mode and pending seed are static so they survive the scene load between SetGameMode and
    /// Start.
    /// </summary>
    private static GameMode s_mode = GameMode.SURVIVAL;
    /// <summary>
    /// Zero means no seed is pending; Start resets it to zero once it has used it.
    /// </summary>
    private static int      s_pendingSeed;

    public int TutorialSeed;

    public GameObject TutorialDoor;
    public GameObject TutorialDispenser;

    // Prefabs
    public GameObject PlayerPrefab;

    // Scene references
    public Transform StartingPoint;

    private RoomManager _roomManager;

    private Player _player;

    private float _sessionDuration;
    private bool _gameOver;

    /// <summary>
    /// Highest score found on the daily leaderboard. It stays 0 if GetTopScore finds nothing, which
    /// disables the winner check in DelayedGameOver.
    /// </summary>
    private int _topDailyScore;

    /// <summary>
    /// Stays 0 unless OnInvalidChecksum fires. Any other value stops DelayedGameOver from reporting
    /// the score.
    /// </summary>
    private int _flag;

    public bool Paused { get; private set; }

    public string LeaderboardId { get; private set; }

    public static void SetGameMode( GameMode mode )
    {
        s_mode = mode;

        // The daily seed depends only on the server date, so every session on the same day gets
        // the same value. For example, day 10 gives Year times 11.
        if ( s_mode == GameMode.DAILY_CHALLENGE )
        {
            var now = ClientSDK.Utils.DateUtils.ServerTime;
            s_pendingSeed = now.Year * ( now.DayOfYear + 1 );
        }
        else if ( s_mode == GameMode.TUTORIAL )
        {
            // Tutorial sessions always use this fixed seed. Survival leaves the pending seed at
            // zero.
            s_pendingSeed = 155;
        }
    }

    public static GameMode Mode => s_mode;

    private void Awake()
    {
        _sessionDuration = 0;
        _flag            = 0;
    }

    protected void Start()
    {
        StaticData.Init(true);

        GameRnd.Reset();

        // The seed must be assigned before HeroManager.Init below, because Init shuffles the hero
        // roster with GameRnd.
        if ( s_pendingSeed != 0 )
        {
            GameRnd.AssignSeed( s_pendingSeed );
            // Seeded modes use the seed text as the leaderboard id, so each daily challenge has
            // its own board.
            LeaderboardId = s_pendingSeed.ToString();
            if ( s_mode == GameMode.TUTORIAL )
            {
                TutorialSeed = s_pendingSeed;
                Debug.Log( "USING SEED " + TutorialSeed );
            }
            s_pendingSeed = 0;
        }
        else
        {
            LeaderboardId = "survival";
        }

        SoundManagerProxy.InitSettings();

        _roomManager = GetComponent<RoomManager>();
        _roomManager.Init();
        // The session subscribes to room unlocks here; each unlock rescans for wave teleport
        // points.
        _roomManager.RoomUnlocked += OnRoomUnlocked;

        _player = ObjMgr.Instance.Instantiate<Player>( PlayerPrefab );
        _player.transform.parent = transform;
        // A checksum failure on the player only sets _flag; the game keeps running.
        _player.InvalidChecksum  += OnInvalidChecksum;

        var heroes = DataCache.Find<Hero>().ToList();
        var list   = new System.Collections.Generic.List<Hero>();
        foreach ( var hero in heroes )
        {
            // Only heroes with no product id, or whose product the account has bought, go into the
            // roster.
            if ( string.IsNullOrEmpty( hero.ProductId ) || Account.Instance.PrivateData.PurchaseLog.HasPurchasedProduct( hero.ProductId ) )
                list.Add( hero );
        }
        HeroManager.Instance.Init( list.ToArray() );
        HeroManager.Instance.PlayerDied        += OnPlayerDied;
        HeroManager.Instance.PartyMemberDied   += OnPartyMemberDied;

        HeroBase.ResetTrackedPlayer();
        // The player hero is added first, so it is always the first party member and the fallback
        // for selection.
        var playerHero = HeroManager.Instance.AddToParty( Constants.Heroes.PLAYER );
        playerHero.IsPlayer       = true;
        playerHero.transform.position = StartingPoint.position;

        if ( AdminFlags.IsSet( "fullParty" ) )
        {
            var all = DataCache.Find<Hero>().ToArray();
            // Debug path that fills the party with other hero types until IsPartyFull. It skips
            // the PLAYER type and the player's own type so none is added twice.
            for ( int i = 0; i < all.Length && !HeroManager.Instance.IsPartyFull; ++i )
            {
                if ( all[i].Type == Constants.Heroes.PLAYER || all[i].Type == playerHero.HeroType )
                    continue;

                var hero = HeroManager.Instance.AddToParty( all[i].Type );
                if ( hero != null )
                {
                    hero.transform.position = StartingPoint.position;
                    // The offset grows with party size. The first extra hero sees a length of 2
                    // and gets 8, the next gets 12, so heroes don't overlap.
                    hero.transform.DeltaX( 4 * HeroManager.Instance.ActiveParty.Length );
                }
            }
        }

        InputHandler.Instance.SelectHero( playerHero );

        WaveManager.Instance.Init( DataCache.Find<Zombien>().ToArray() );

        Analytics.TrackGameStarted( Mode );

        Account.Instance.PublicData.Stats.Increment( "sessions_played" );

        if ( s_mode == GameMode.DAILY_CHALLENGE )
        {   
            // Only the daily challenge needs the current top score, for the winner achievement at
            // game over.
            StartCoroutine( GetTopScore() );
        }

        if ( Mode == GameMode.TUTORIAL )
        {
            StartCoroutine( ShowOpeningTutorial() );
        }
    }

    IEnumerator ShowOpeningTutorial()
    {
        yield return new WaitForSeconds( 1.0f );

        var step = Tutorial.Instance.GetStep( "welcome" );
        var data = new MessageDialog.MessageData()
        {
            Title   = step.Title,
            Message = step.Description,
            ButtonText = "Okay",
            Pause = true
        };

        var dialog = DialogManager.Instance.Display<MessageDialog.MessageData, bool>( DialogManagerViews.MESSAGE_DIALOG, data );

        // Waits until the welcome dialog closes before marking the step seen and moving on to the
        // movement hint.
        yield return dialog.Routine;

        Tutorial.Instance.MarkStepAsSeen( step.Id );

        yield return new WaitForSeconds( 0.5f );

        step = Tutorial.Instance.GetStep( "movement" );
        // The movement hint is anchored to whichever hero is selected, which Start has set to the
        // player hero.
        var player = InputHandler.Instance.SelectedHero;

        yield return StartCoroutine( TutorialRig.Instance.DisplayStepForWorldItem( step, player.gameObject ) );
    }

    IEnumerator GetTopScore()
    {
        var scoresCall = AppController.AppClient.GetScores( LeaderboardId );
        yield return WaitFor( scoresCall );

        // Reads the client's cached leaderboards after the call finishes. If the board is missing,
        // the top score stays 0.
        if ( AppController.AppClient.Leaderboards != null )
        {
            if ( AppController.AppClient.Leaderboards.ContainsKey( LeaderboardId ) )
            {
                var scores = AppController.AppClient.Leaderboards[ LeaderboardId ];
                foreach ( var score in scores )
                {
                    if ( score.Score > _topDailyScore )
                    {
                        _topDailyScore = score.Score;
                    }
                }
            }
        }
    }

    void Update()
    {
        // Session time stops during pauses and after game over, so it counts only active play.
        if ( !_gameOver && !Paused)
        {
            _sessionDuration += Time.deltaTime;
        }
    }

    void OnInvalidChecksum()
    {
        // Picks a value from 1 to 99, so the flag can never go back to 0.
        _flag = new System.Random().Next( 1, 100 );
    }

    void OnPlayerDied()
    {
        // Starting the coroutine by name lets StopCoroutine by name cancel a pending run first, so
        // only one game-over sequence is ever active.
        StopCoroutine( "DelayedGameOver" );
        StartCoroutine( "DelayedGameOver" );
    }

    public void Pause()
    {
        Paused = true;

        var tracker = DialogManager.Instance.Display<bool, PauseDialog.Response>( DialogManagerViews.PAUSE_DIALOG, true );
        StartCoroutine( WaitOnPauseDialog( tracker ) );
        // Time scale 0 freezes scaled-time waits and movement until Unpause sets it back to 1.
        Time.timeScale = 0;

        HUD.Instance.Hide();
    }

    IEnumerator WaitOnPauseDialog( ViewTracker<bool, PauseDialog.Response> tracker )
    {
        yield return tracker.Routine;

        if ( tracker.Output == PauseDialog.Response.RESUME )
        {
            Unpause();
        }
        else if ( tracker.Output == PauseDialog.Response.RESTART )
        {
            // Restart calls SetGameMode again, because Start cleared the pending seed. The
            // reloaded scene then gets the same daily or tutorial seed.
            SetGameMode( Mode );
            SceneTransition.LoadScene( Scenes.studio );
        }
        else
        {
            // Any response other than resume or restart goes back to the main menu.
            SceneTransition.LoadScene( Scenes.MainMenu );
        }
    }

    public void Unpause()
    {
        Paused = false;

        HUD.Instance.Show();
        Time.timeScale = 1;
    }

    IEnumerator DelayedGameOver()
    {
        // Setting the flag first stops Update from adding more session time during the two-second
        // delay.
        _gameOver = true;

        HeroManager.Instance.Cleanup();
        WaveManager.Instance.Cleanup();

        // The winner achievement needs a fetched top score above 0, and the local score must beat
        // it.
        if ( s_mode == GameMode.DAILY_CHALLENGE && _topDailyScore > 0 && Player.LocalPlayer.Score > _topDailyScore )
        {
            AchievementTracker.Record( "daily_challenge_winner", 1 );
        }

        yield return new WaitForSeconds( 2.0f );
        
        // Log Stats

        var stats = Account.Instance.PublicData.Stats;

        stats.SetStatIfHigher<float>( "longest_session", _sessionDuration );

        var time = stats.GetStat<float>( "time_played" );
        time += _sessionDuration;
        stats.SetStat( "time_played", time );

        // This count already includes the current session, because Start incremented it, so it is
        // at least as large as in Start.
        int numSessions = stats.GetStat<int>( "sessions_played" );

        // Average Session
        var average = stats.GetStat<float>( "average_session" );
        var diff    = _sessionDuration - average;
        // Running mean: average plus (value minus average) divided by the count. With an average
        // of 100, a session of 160 and 3 sessions, the difference is 60, a third of that is 20,
        // and the new average is 120.
        diff       *= 1.0f / numSessions;
        average    += diff;
        stats.SetStat<float>( "average_session", average );

        // Score Related
        bool highestEver = stats.SetStatIfHigher<int>( "high_score", Player.LocalPlayer.Score );

        if ( s_mode == GameMode.DAILY_CHALLENGE )
        {
            // Daily bests are kept per day under keys that start with the seed.
            stats.SetStatIfHigher<int>( LeaderboardId + "_score", Player.LocalPlayer.Score );
        }
                
        // Average
        average = stats.GetStat<float>( "average_score" );
        diff    = Player.LocalPlayer.Score - average;
        diff   *= 1.0f / numSessions;
        average = average + diff;
        stats.SetStat( "average_score", average );

        // Waves Reached Related 
        bool mostWaves = stats.SetStatIfHigher<int>( "most_waves", WaveManager.Instance.TotalWaves );
        if ( s_mode == GameMode.DAILY_CHALLENGE )
        {
            stats.SetStatIfHigher<int>( LeaderboardId + "_waves", WaveManager.Instance.TotalWaves );
        }                

        // Average
        average = stats.GetStat<int>( "average_waves" );
        diff = WaveManager.Instance.TotalWaves - average;
        diff *= 1.0f / numSessions;
        average = average + diff;
        // The wave average is stored as a rounded int, so the fraction is lost each session. An
        // average of 4 with 7 waves over 2 sessions becomes 5.5, stored as 6.
        stats.SetStat( "average_waves", Mathf.RoundToInt(average) );

        // Leaderboards
        if ( _flag == 0 )
        {
            // The score goes to the server only while _flag is 0. The account save below runs
            // either way.
            BaseJalvoZa<ServerMessage, Account>.Instance.ReportScore( LeaderboardId, Player.LocalPlayer.Score );
        }
        AccountManager.ScheduleAccountSave( false );

        // Display Results

        if ( DialogManager.Instance.CurrentView != null )
        {
            // Closes any open dialog, such as the pause menu, before the game-over dialog appears.
            DialogManager.Instance.CurrentView.Close();
        }
        HUD.Instance.Hide();
        
        var data = new GameSessionData();
        data.Score   = Player.LocalPlayer.Score;
        data.Waves   = WaveManager.Instance.TotalWaves;
        data.NewHighScore = highestEver;
        data.NewWavesRecord = mostWaves;

        Analytics.TrackGameCompleted( Mode, WaveManager.Instance.TotalWaves, Player.LocalPlayer.Score, ( int )_sessionDuration );
        DialogManager.Instance.Display<GameSessionData, bool>( DialogManagerViews.GAME_OVER_DIALOG, data );
    }

    void OnPartyMemberDied( Constants.Heroes heroType )
    {
        // Picks a new hero only when the dead hero was the selected one, or when nothing is
        // selected. The player hero is not reselected here because it stays first in the party.
        if ( InputHandler.Instance.SelectedHero == null || InputHandler.Instance.SelectedHero.HeroType == heroType )
        {
            if ( HeroManager.Instance.ActiveParty.Length > 0 )
            {
                InputHandler.Instance.SelectHero( HeroManager.Instance.ActiveParty[0] );
            }
        }
    }

    private void OnRoomUnlocked( Room room )
    {
        StartCoroutine( WaveManager.Instance.ScanForTeleportationPoints() );
    }

    public Player GetPlayer() { return _player; }
}
