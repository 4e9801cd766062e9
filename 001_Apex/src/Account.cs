/*
 * Keeps one shared player account, saved as JSON in PlayerPrefs under ACCOUNT_KEY, and keeps it in
 * step with the backend. Load restores it from local storage. New registers with upsert; if that
 * fails, it builds a local account and marks registration as pending. Push sends changes: while
 * registration is pending it retries registration instead, and otherwise it updates the account
 * and sets NeedsSync on a 409 conflict. Sync fetches the server copy, and Merge combines it with
 * the local one and saves it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using JsonFx.Json;

using UnityEngine;

public class Account: BaseAccount<PrivatePlayerState, PublicPlayerState, FriendData>
{
    public const string ACCOUNT_KEY = "account";
    /// <summary>
    /// Push sets this and its callbacks clear it, except after a 409 conflict. Then it stays true
    /// until Merge or Sync's error callback clears it.
    /// </summary>
    public static bool IsSaving = false;

    /// <summary>
    /// LocalStorage key that holds 1 while a registration made offline still has to reach the
    /// server. New sets it and Push deletes it once registration succeeds.
    /// </summary>
    private const string PENDING_REGISTRATION_KEY = "pendingRegistrationKey";

    public Dictionary<string, FriendData> FriendData;

    public static Account Instance { get; private set; }

    /// <summary>
    /// Returns true if the backend returned a 409 during the most recent account creation or update.
    /// Gets set to false if the most recent account op was successful
    /// </summary>
    public static bool NeedsSync { get; private set; }
    
    /// <summary>
    /// Drops only the in-memory instance. The JSON saved under ACCOUNT_KEY stays, so a later Load
    /// can restore it.
    /// </summary>
    public static void Reset()
    {
        Debug.Log("****** Account.Reset() ******");
        Instance = null;
    }

    public Account()
    {
        FriendData = new Dictionary<string, FriendData>();
        CreatedAt = DateTime.UtcNow;
    }
    
    public Account(string displayName)
    {
        DisplayName = displayName;
    }

    /// <summary>
    /// JsonIgnore keeps this derived flag out of the JSON that SaveLocal writes.
    /// </summary>
    [JsonIgnore]
    public bool IsFacebookConnected
    {
        get
        {
            foreach (var entry in Providers)
            {
                if (entry.Provider == ProviderType.FACEBOOK)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static bool HasLocalAccount()
    {
        return PlayerPrefs.HasKey(ACCOUNT_KEY);
    }

    /// <summary>
    /// Coroutine that yields the restored instance once, or null when nothing is stored. In debug
    /// builds, reading PrivateData and PublicData serves as a check: if either throws, the stored
    /// JSON is deleted so the next launch starts without a local account.
    /// </summary>
    public static IEnumerator Load()
    {
        if (HasLocalAccount())
        {
            Instance = Json.GetObjectFromJson<Account>(PlayerPrefs.GetString(ACCOUNT_KEY));
            
            // try deserializing custom fields.
            if (Debug.isDebugBuild)
            {
                try
                {
                    var privateState = Instance.PrivateData;
                    var publicState = Instance.PublicData;
                }
                catch (Exception e)
                {
                    Debug.Log("Failed to deserialize account" + e);
                    Instance = null;
                    PlayerPrefs.DeleteKey(ACCOUNT_KEY);
                    PlayerPrefs.Save();
                }
            }
        }

        yield return Instance;
    }

    /// <summary>
    /// Returns the Authenticate operation; its callbacks run later. On success it adopts the server
    /// account with empty player states. On failure it builds the same shape locally from the given
    /// providers and marks registration pending so Push retries it. Both paths persist the result
    /// with SaveLocal.
    /// </summary>
    public static IAsyncOp New(List<ProviderEntry<FriendData>> providers)
    {
        Debug.Log("Account.New()");

        var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest
        {
            Upsert = true,
            Providers = providers
        };

        Debug.Log("Account.New() request = " + request);
        Debug.Log("Account.New() request = " + Json.GetJsonString(request));
        
        var operation = AppController.AppClient.Authenticate(request, response => {
            Logger.Log("New Account Success!");
            Instance = response.Account;
            Instance.PrivateData = new PrivatePlayerState();
            Instance.PublicData = new PublicPlayerState();
            SaveLocal();
        }, error => {
            Logger.LogError("New Account Failure: " + error.Message);
            
            // create a local account and sync up later
            Instance = new Account();
            Instance.CreatedAt = DateTime.UtcNow;
            Instance.SetProviders(providers);
            Instance.PrivateData = new PrivatePlayerState();
            Instance.PublicData = new PublicPlayerState();
            SaveLocal();

            LocalStorage.Instance.StoreInt(PENDING_REGISTRATION_KEY, 1);
        });

        return operation;
    }

    /// <summary>
    /// Instance must be non-null, because the data version and device id are written into it before
    /// anything is sent.
    /// </summary>
    public static IAsyncOp Push()
    {
        IsSaving = true;
        Instance.PublicData.DataVersion = AppController.Instance.DataVersion;
        Instance.PrivateData.LastUpdateDeviceId = SystemInfo.deviceUniqueIdentifier;

        // if we failed that last account registration, try one more time to register first
        if (LocalStorage.Instance.LoadInt(PENDING_REGISTRATION_KEY, 0) == 1)
        {
            var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest
            {
                Upsert = true,
                Providers = Instance.Providers
            };
            
            var operation = AppController.AppClient.Authenticate(request, response => {
                Logger.Log("New Account Success!");
                Instance.Id = response.Account.Id;
                Instance.Version = response.Account.Version;
                Instance.SetProviders(response.Account.Providers);
                LocalStorage.Instance.DeleteKey(PENDING_REGISTRATION_KEY);

                IsSaving = false;
            }, error => {
                Logger.LogError("Pending Registration Account Failure: " + error.Message);
                // Keeps the flag at 1 so the next Push tries registering again.
                LocalStorage.Instance.StoreInt(PENDING_REGISTRATION_KEY, 1);
                
                IsSaving = false;
            });

            return operation;
        }

        // Sends the whole local account with its Id and AuthToken. On success, only the returned
        // Version is copied back.
        return AppController.AppClient.UpdateAccount(Instance, Instance.Id, Instance.AuthToken, response => {
            Logger.Log("Update Account Success!");
            Instance.Version = response.Account.Version;
            IsSaving = false;
        }, error => {
            Logger.LogWarning("UpdateAccount failure: " + error.Message);
            // A 409 leaves both NeedsSync and IsSaving true so the caller can run Sync. Any other
            // error clears both.
            NeedsSync = (error.StatusCode == System.Net.HttpStatusCode.Conflict);
            IsSaving = NeedsSync;
        });
    }

    /// <summary>
    /// Fetches the server account with the stored token and hands it to Merge. On failure only
    /// IsSaving is cleared, so NeedsSync keeps its value.
    /// </summary>
    public static IAsyncOp Sync()
    {
        Debug.Log("*** Sync()");
        return AppController.AppClient.GetMe(Instance.AuthToken, response =>
        {
            Logger.Log("Version Sync Success!");
            Merge(response.Account);
        }, error =>
        {
            Logger.LogError("Sync Failure: " + error.Message);
            IsSaving = false;
        });
    }

    /// <summary>
    /// Serializes the whole Instance except JsonIgnore members. PlayerPrefs.Save then writes it to
    /// disk at once.
    /// </summary>
    public static void SaveLocal()
    {
        PlayerPrefs.SetString(ACCOUNT_KEY, Json.GetJsonString(Instance));
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Adopts an account from elsewhere, fills in any missing player states so later code can use
    /// them without null checks, and persists the result.
    /// </summary>
    public static void Init(Account account)
    {
        Instance = account;

        if (Instance.PrivateData == null) 
        {
            Instance.PrivateData = new PrivatePlayerState();
        }

        if (Instance.PublicData == null) 
        {
            Instance.PublicData = new PublicPlayerState();
        }
        
        Account.SaveLocal();
    }

    /// <summary>
    /// Null or empty names are ignored and the current name is kept.
    /// </summary>
    public void SetDisplayName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            DisplayName = name;
        }
    }

    public void SetId(string id)
    {
        Id = id;
    }

    /// <summary>
    /// With no local account, the server copy is taken as is; otherwise AccountManager decides the
    /// merged result. Either way the outcome is saved, and both the saving flag and the conflict
    /// flag are cleared.
    /// </summary>
    private static void Merge(Account other)
    {
        if (Instance == null)
        {
            Instance = other;
        }
        else
        {
            Instance = AccountManager.Instance.MergeAccounts(Instance, other);
        }

        SaveLocal();

        IsSaving = false;
        NeedsSync = false;
    }
        
    /// <summary>
    /// Providers are compared by type only, so analytics hears about each incoming type that is not
    /// already present. The whole list is then replaced, which drops entries missing from the
    /// input. Example: current types A, incoming A and B, gives one analytics call for B and a list
    /// of A and B.
    /// </summary>
    public void SetProviders(List<ProviderEntry<FriendData>> providers)
    {
        foreach (var provider in providers)
        {
            var isNew = true;

            foreach (var thisProvider in Providers)
            {
                if(provider.Provider == thisProvider.Provider)
                {
                    isNew = false;
                }
            }

            if (isNew)
            {
                Analytics.TrackSocialNetworkConnected(provider.Provider);
            }
        }
        
        Providers = providers;
    }

    /// <summary>
    /// Returns the first entry of the given type, or null when none matches.
    /// </summary>
    public ProviderEntry<FriendData> GetProvider(ProviderType t)
    {
        foreach (var provider in Providers)
        {
            if (provider.Provider == t)
            {
                return provider;
            }
        }

        return null;
    }
}
