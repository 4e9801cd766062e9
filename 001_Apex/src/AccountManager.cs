using ClientSDK.Utils;
using System.Collections;
using UnityEngine;

public class AccountManager : BaseScript
{
    public static AccountManager Instance;

    /// <summary>
    /// Both intervals are in seconds, like Time.time: a server save at most every 300 s and a local
    /// save at most every 60 s.
    /// </summary>
    private static readonly int SERVER_SAVE_INTERVAL = 5 * 60;
    private static readonly int LOCAL_SAVE_INTERVAL = 1 * 60;

    private static readonly int FRIEND_REFRESH_INTERVAL = 30 * 60;

    private bool _serverSavePending = true;
    /// <summary>
    /// Both saves start pending. The first server save cannot fall due before Time.time passes 300,
    /// but the first local save can run on the first check once scheduled saves are enabled.
    /// </summary>
    private float _nextServerSave = SERVER_SAVE_INTERVAL;

    private bool _localSavePending = true;
    private float _nextLocalSave;

    public static bool ScheduledSavesEnabled = false;

    public void Start()
    {
        Instance = this;

        // InvokeRepeating finds the method by its string name, so renaming GetFriends or
        // SaveMonitor stops these calls without a compile error.
        InvokeRepeating("GetFriends", FRIEND_REFRESH_INTERVAL, FRIEND_REFRESH_INTERVAL);
        // The scheduled saves fall due here, checked once a second.
        InvokeRepeating("SaveMonitor", 1, 1);
    }

    // This will let the system know we need to save the Account
    // The save may not be immediate, but we'll force a save in a minute if it doesn't happen
    public static void ScheduleAccountSave(bool lazy = true)
    {
        if (Instance != null)
        {
            Instance._serverSavePending = true;
            Instance._localSavePending = true;

            if (!lazy)
            {
                // The checks use a strict ">", so a forced save runs on the next once-a-second
                // check after this frame, not right away.
                Instance._nextServerSave = Time.time;
                Instance._nextLocalSave = Time.time;
            }
        }
    }

    private bool SaveMonitor()
    {
        return CheckPendingSave();
    }

    public static bool CheckPendingSave()
    {
        if(!ScheduledSavesEnabled || Account.Instance == null)
        {
            return false;
        }

        // The || stops after the first check that saves, so at most one save runs per tick. A
        // server save also clears the local pending flag.
        return Instance.CheckPendingServerSave() || Instance.CheckPendingLocalSave();
    }

    private bool CheckPendingServerSave()
    {
        if (Time.time > _nextServerSave && _serverSavePending && Account.Instance != null)
        {
            AccountManager.SaveAccountServerImmediate();
            return true;
        }

        return false;
    }

    private bool CheckPendingLocalSave()
    {
        if (Time.time > _nextLocalSave && _localSavePending && Account.Instance != null)
        {
            AccountManager.SaveAccountLocalImmediate();
            return true;
        }
        return false;
    }

    public static void SaveAccountServerImmediate()
    {
        if (Account.Instance != null)
        {
            // A server save counts as a local save too, because SaveServerCo writes the local copy
            // itself.
            Instance._serverSavePending = false;
            Instance._nextServerSave = Time.time + SERVER_SAVE_INTERVAL;

            Instance._localSavePending = false;
            Instance._nextLocalSave = Time.time + LOCAL_SAVE_INTERVAL;

            Instance.SaveServer();
        }
    }

    public static void SaveAccountLocalImmediate()
    {
        if (Account.Instance != null)
        {
            Instance._localSavePending = false;
            Instance._nextLocalSave = Time.time + LOCAL_SAVE_INTERVAL;

            Instance.SaveLocal();
        }
    }

    // This will store the account information as a string in SharedPrefs
    private void SaveLocal()
    {
        // No account means shits broke
        if (Account.Instance == null)
        {
            return;
        }

        StartCoroutine(SaveLocalCo());
    }

    private void SaveServer()
    {
        if (Account.Instance == null)
        {
            return;
        }

        StartCoroutine(SaveServerCo());
    }

    private IEnumerator SaveLocalCo()
    {
        if (Account.Instance == null)
        {
            yield break;
        }

        PlayerPrefs.SetString("account", Json.GetJsonString(Account.Instance, false, true));

        // The string is set now, and the write to disk happens on the next frame.
        yield return null;
        PlayerPrefs.Save();
    }

    public IEnumerator SaveServerCo()
    {
        if (Account.Instance == null)
        {
            ClientSDK.Utils.Logger.LogError("Trying to save null Account.Instance");
            yield break;
        }

        // The local copy is written before the push and again after any sync, so disk ends up
        // holding the synced state.
        SaveLocal();

        // When another save is in progress, this one stops after the local write and does not
        // push. Its pending flag was already cleared by the caller.
        if (Account.IsSaving)
        {
            ClientSDK.Utils.Logger.Log("Trying to save with another in progress.");
            yield break;
        }

        yield return WaitFor(Account.Push());

        if (Account.NeedsSync)
        {
            yield return WaitFor(Account.Sync());
        }

        SaveLocal();
    }

    /// <summary>
    /// Same device: ours is kept with the higher of the two version numbers. Different devices: the
    /// whole account with the higher version wins, and a tie goes to ours. Example: ours v3, theirs
    /// v5 from another device gives theirs.
    /// </summary>
    public Account MergeAccounts(Account ours, Account theirs)
    {
        // If we came from the same device, prefer the version #
        if (ours.PrivateData.LastUpdateDeviceId == theirs.PrivateData.LastUpdateDeviceId)
        {
            ours.Version = Mathf.Max(ours.Version, theirs.Version);
        }
        else
        {
            // Prefer the one with the greater version #, otherwise ours
            return ours.Version >= theirs.Version ? ours : theirs;
        }

        return ours;
    }

    private void GetFriends()
    {
        if (BaseJalvoZa<ServerMessage, Account>.Instance != null && Account.Instance != null)
        {
            BaseJalvoZa<ServerMessage, Account>.Instance.GetFriends();
        }
    }

    public void OnApplicationPause(bool status)
    {
        if (status)
        {
            if (Account.Instance != null)
            {
                _localSavePending = false;
                // This moves the next local save back one interval from its old due time, not from
                // now.
                _nextLocalSave += LOCAL_SAVE_INTERVAL;

                // Written and saved in the same call, not through the coroutine, so the data
                // reaches disk before the pause finishes.
                PlayerPrefs.SetString("account", Json.GetJsonString(Account.Instance, false, true));
                PlayerPrefs.Save();
            }

            // We no longer need the initial Server Time because we'll be compensating for the elapsed time between save and reload
            DateUtils.InvalidateServerTime();
        }
        else
        {
            // We got to disk before we went away - push this immediately when restoring service
            AccountManager.SaveAccountServerImmediate();
        }
    }
}
