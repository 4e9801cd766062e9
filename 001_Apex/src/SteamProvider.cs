/*
 * Connects the game to Steam through the ManagedSteam wrapper. Initialize runs the setup at once
 * and keeps the result in a static Steam interface shared by all instances. Login, Uid and
 * achievement reporting succeed or act only when that interface is set, and each call returned is
 * already done.
 */
using ManagedSteam;
using ManagedSteam.Exceptions;
using ManagedSteam.CallbackStructures;
using ClientSDK.Renrevel;
using System;

public class SteamProvider : AuthProviderBase {

	// Steam app id of the game.
	private const uint SteamAppId = 0;

	/// <summary>
	/// Null until Steam.Initialize succeeds; the provider's Steam calls are guarded by a null check
	/// on it.
	/// </summary>
	public static Steam SteamInterface { get; set; }

	public SteamProvider() {}

    /// <summary>
    ///     Initialize Steam Session
    /// </summary>
    private class SteamInit : ProviderCall
    {
        public override void Go() {
			base.Go();
			Steam.RestartAppIfNecessary(SteamAppId);
			// Each listed failure is logged and swallowed, leaving SteamInterface as it was, so
			// the call still completes and Success reports whether an interface exists. Exceptions
			// of other types propagate out of Go.
			try {
				SteamInterface = Steam.Initialize();
			}
			catch(AlreadyLoadedException e)
			{
				UnityEngine.Debug.LogError("The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.");
				UnityEngine.Debug.LogError(e.Message);
			}
			catch(SteamInitializeFailedException e)
			{
				UnityEngine.Debug.LogError("Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.");
				UnityEngine.Debug.LogError(e.Message);
			}
			catch(SteamInterfaceInitializeFailedException e) 
			{
				UnityEngine.Debug.LogError("Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.");
				UnityEngine.Debug.LogError(e.Message);
			}
			catch(DllNotFoundException e)
			{
				UnityEngine.Debug.LogError("Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.");
				UnityEngine.Debug.LogError(e.Message);
			}

            _isDone = true;

            Success = SteamInterface != null;
            if (SteamInterface != null)
            {
                UnityEngine.Debug.Log("STEAM " + _isDone + " " + Success + " " + SteamInterface.User.GetSteamID().AsUInt64.ToString());
                StatsGetStatIntResult r = SteamInterface.Stats.GetStatInt("com.fentario.zombiens.weapon_types_kills");
                UnityEngine.Debug.Log("Stat=" +r.Result+ " " +r.IntValue);
            }
      }
	}

    /// <summary>
    ///     Confirm the Steam session is available.
    /// </summary>
    private class SteamLogin : ProviderCall
    {
        public override void Go() {
            base.Go();

            _isDone = true;
            // Login only confirms that initialization produced an interface; no prompt or network
            // call happens here.
            Success = SteamInterface != null;
        }
    }

	public override ProviderCall Initialize() {
        SteamInit ss = new SteamInit();
        ss.Go();

		// Handlers are attached only when initialization gave an interface; they log Steam
		// exceptions and overlay changes.
		if (SteamInterface != null)
		{
			SteamInterface.ExceptionThrown += this.ExceptionThrown;
			SteamInterface.Friends.GameOverlayActivated += OverlayToggle;
		}

		return ss;
	}

	/// <summary>
	/// 	Start authentication process.
	/// </summary>
	public override ProviderCall Login() {

        SteamLogin sl = new SteamLogin();
        sl.Go();
        return sl;
	}
	
	/// <summary>
	/// Reports STEAM_64 even though the factory also creates this provider for STEAM_32.
	/// </summary>
	public override ProviderType ProviderType { get { return ProviderType.STEAM_64; } }

	public override void ReportScore(string boardId, int score) {
		if (SteamInterface == null)
			return;
	}
	
	public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked) {
		if (SteamInterface == null)
			return;
		
		// Incremental specs send progress to the stat named by Counter whether or not they are
		// unlocked; other specs set the achievement by Id only when unlocked.
		if (spec.Incremental) {
			SteamInterface.Stats.SetStat(spec.Counter, progress);
		}
		else if (unlocked) {
			SteamInterface.Stats.SetAchievement(spec.Id);
		}
		
		// Stats are stored after every report, even when neither branch wrote anything.
		SteamInterface.Stats.StoreStats();
	}

	public void OverlayToggle(GameOverlayActivated value)
	{
		if(value.Active)
		{
			UnityEngine.Debug.Log("Overlay shown");
		}
		else
		{
			UnityEngine.Debug.Log("Overlay closed");
		}
	}

	public void ExceptionThrown(Exception e)
	{
	    UnityEngine.Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
	}

	// ****************************************************************
	// Getters / Setters
	// ****************************************************************

	public override string Uid {
		get {
            // The 64-bit Steam ID as decimal text, or null before a successful init; assigned
            // values are ignored.
            return SteamInterface != null ? SteamInterface.User.GetSteamID().AsUInt64.ToString() : null;
		}
        set {}
	}
}
