/*
 * Keeps one persistent hub that links the player's account to external social network providers
 * and to the game's application client. AddProvider creates providers on demand and stores them in
 * Networks, ConnectProvider connects them, and Authenticate registers them with the server,
 * yielding an AuthenticationStatus and then fetching friends. Friend lists go from a provider
 * profile call into UpdateFriends, which posts them to the server, and GetFriends pulls the
 * server's friend accounts back into Friends. Initialize must supply the application client before
 * any server call, and Account.Instance is the shared account state that is read and updated
 * throughout. Scores and achievement progress go to every entry in Networks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ClientSDK.Utils;
using ClientSDK.Renrevel;

public abstract class BaseJalvoZa<TServerMessage, TAccount> : BaseScript
    where TServerMessage : class
    where TAccount : class
{
    /// <summary>
    /// Values that Authenticate yields, apart from NONE; CONFLICT_SWITCH means the server answered
    /// HTTP 409 Conflict and the conflict handler's routine then reported true.
    /// </summary>
    public enum AuthenticationStatus
    {
        NONE,
        SUCCESS,
        AUTH_FAIL,
        CONNECT_FAIL,
        CONFLICT_SWITCH
    }

    public static NetworkStatus InternetAvailability = NetworkStatus.ONLINE;
    public static string DEFAULT_SCOREBOARD = "honor_roll";
    public static string ScoreboardIdFormat = "com.fentario.dragonacademy.level.{0}";
    public static string AssetServer = "http://assets-integration.renrevel.com/11/";

    /// <summary>
    /// Set by Awake, so it stays null until an instance has awoken, and the last instance to awake
    /// replaces any earlier one.
    /// </summary>
    private static BaseJalvoZa<TServerMessage, TAccount> _instance;
    public static BaseJalvoZa<TServerMessage, TAccount> Instance { get { return _instance; } }

    private TAccount[] _friends;
    public TAccount[] Friends
    {
        get {
            // Returns a shallow copy, so callers can't change the stored array's slots, or an
            // empty array when nothing has been set; the setter keeps the given array as is.
            return _friends == null?new TAccount[0]:(TAccount[]) _friends.Clone();
        }
        set{ _friends = value; }
    }

    /// <summary>
    /// Supplied through SetConflictHandler and invoked by Authenticate only after a 409 Conflict;
    /// its routine runs inside an AsyncRoutine&lt;bool&gt;, and the resulting Value picks
    /// CONFLICT_SWITCH or AUTH_FAIL.
    /// </summary>
    private Func<INetworkProvider, IEnumerator> _conflictHandler;


    /// <summary>
    /// Holds at most one provider per type, and entries are added only through AddProvider. Most
    /// methods here read from it or fan out over it.
    /// </summary>
    protected Dictionary<ProviderType, INetworkProvider> Networks = new Dictionary<ProviderType, INetworkProvider>();
    protected ApplicationClient<TServerMessage, TAccount, FriendData> _appClient;
    
    protected BaseJalvoZa()
        : base()
    {
    }
    
    /// <summary>
    /// Survives scene loads, so the instance and its Networks persist for the whole session.
    /// </summary>
    public virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    public void Initialize(ApplicationClient<TServerMessage, TAccount, FriendData> appClient)
    {
        _appClient = appClient;
    }
       
    /// <summary>
    /// Unity runs this as a coroutine. Only a resume is acted on, and the passed paused value,
    /// which is always false at that point, tells the Facebook provider that focus came back.
    /// </summary>
    private IEnumerator OnApplicationPause(bool paused)
    {
        Logger.Log("OnApplicationPause: paused = " + paused);
        if (!paused)  // unity features irregular pause messages
        {
            if (Networks.ContainsKey(ProviderType.FACEBOOK) && Networks[ProviderType.FACEBOOK].IsAuthenticating)
            {
                yield return new WaitForSeconds(2); // let any fb authentication break be handled immediately
                ((FacebookProvider)Networks[ProviderType.FACEBOOK]).OnApplicationFocus(paused);
            }
        }
    }

    /// <summary>
    /// Null or empty lists send nothing. Foreground calls and lists under 500 go as one request.
    /// Background lists of 500 or more go in batches of up to 500, each awaited before the next:
    /// 1,234 friends become ranges starting at 0, 500 and 1000 with counts 500, 500 and 234.
    /// </summary>
    public IEnumerator UpdateFriends(ProviderType providerType, List<FriendEntry> friends, bool background)
    {
        if (friends == null || friends.Count == 0)
            yield break;

        if (!background || friends.Count < 500)
        {
            yield return WaitFor(DoUpdateFriends(providerType, friends, background));
        }
        else // split into pieces to avoid failure in batching by the sdk
        {
            int index = 0;
            while (index < friends.Count)
            {
                int friendCount = Math.Min(friends.Count - index, 500);
                yield return WaitFor(DoUpdateFriends(providerType, friends.GetRange(index, friendCount), background));
                index += friendCount;
            }
        }
    }

    /// <summary>
    /// The request maps a single provider type to the given friends and is sent with
    /// Account.Instance's id and token, so an account must exist. Both callbacks only log, so a
    /// failed batch doesn't stop later batches.
    /// </summary>
    private IAsyncOp DoUpdateFriends(ProviderType providerType, List<FriendEntry> friends, bool background)
    {
        ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.UpdateFriendsRequest request =
            new ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.UpdateFriendsRequest()
            {
                Background = background,
                Networks = new Dictionary<ProviderType, List<FriendEntry>> { { providerType, friends } }
            };


        Logger.Log("UpdateFriends with request " + Json.GetJsonString(request));

        return _appClient.UpdateFriends(
            request,
            Account.Instance.Id,
            Account.Instance.AuthToken,
        response =>
        {
            Logger.Log("Update Friends Success!");
        },
            error =>
            {
                Logger.LogError("Update Friends Error: " + error.Message);
                              
            });
    }

    /// <summary>
    /// On success the server's accounts replace Friends; on error Friends keeps its previous value.
    /// </summary>
    public IAsyncOp GetFriends()
    {
        return _appClient.GetFriends(
                Account.Instance.Id,
                Account.Instance.AuthToken,
                (response) =>
                {
                    Logger.Log("GetFriends success");
                    Friends = response.Accounts;
                },
            error =>
            {
                Logger.LogError("GetFriends error: " + error.Message);
            });
    }

    /// <summary>
    /// Does nothing for a provider that already has a Uid. Login runs only when Initialize alone
    /// produced no Uid. Only RefreshConnections passes isExisting, so providers connected through
    /// Authenticate get IsAuthenticated from the server result instead.
    /// </summary>
    private IEnumerator ConnectProvider(INetworkProvider p, bool isExisting = false)
    {
        if (p.Uid == null)
        {
            Logger.Log("Initialize " + p.ProviderType);
            yield return WaitFor(p.Initialize());

            if (p.Uid == null)
            {
                Logger.Log("Login " + p.ProviderType);
                yield return WaitFor(p.Login());
            }

            if (isExisting) // set connected here so below calls to get information will respect this one
                p.IsAuthenticated = (p.Uid != null) ? true : false;
        }
    }

    /// <summary>
    /// Starts the refresh without waiting, so callers continue before the providers are connected.
    /// </summary>
    public void RefreshConnectionsInBackground()
    {
        StartCoroutine(RefreshConnections());
    }

    /// <summary>
    /// Recreates a provider for each entry stored on the account, then connects them all in
    /// parallel and refreshes friends in the background once every connection has finished. With no
    /// account, or an account with no providers, only a single null is yielded.
    /// </summary>
    public IEnumerator RefreshConnections()
    {
        if (Account.Instance != null)
        {
            List<IEnumerator> ops = new List<IEnumerator>();
            foreach (ProviderEntry<FriendData> entry in Account.Instance.Providers)
            {
                INetworkProvider p = AddProvider(entry.Provider);
                // The RENREVEL provider gets the stored Uid, and a non-null Uid makes
                // ConnectProvider skip initialization and login for it.
                if (entry.Provider == ProviderType.RENREVEL)
                {
                    (p as RenrevelProvider).Uid = entry.Uid;
                }
                ops.Add(ConnectProvider(p, true));
            }

            if (ops.Count > 0)
            {
                yield return StartAndWaitForParallelExecution(ops, 0, 0);
                StartCoroutine(RefreshFriends());
            }
        }
        yield return null;
    }

    public void ClearNetworks()
    {
        // Providers stay in Networks after Forget, so IsInNetworks still reports them.
        Networks.Values.ForEach(n =>
        {
            n.Forget();
        });
    }
    
    /// <summary>
    /// Only providers that have a Uid contribute, in dictionary enumeration order. CreateAccount
    /// checks for a non-null ProviderEntry instead.
    /// </summary>
    public List<ProviderEntry<FriendData>> GetProviderList()
    {
        List<ProviderEntry<FriendData>> entries = new List<ProviderEntry<FriendData>>();
        foreach(KeyValuePair<ProviderType, INetworkProvider> kvp in Networks)
        {
            if(kvp.Value.Uid != null)
            {
                entries.Add(kvp.Value.ProviderEntry);
            }
        }
        return entries;
    }
    
    /// <summary>
    /// Wraps the Authenticate iterator, whose AuthenticationStatus values are yielded as ordinary
    /// items, in an AsyncRoutine typed for that status.
    /// </summary>
    public AsyncRoutine<AuthenticationStatus> AuthenticateWithStatus(ProviderType providerType, bool upsert = false)
    {
        return new AsyncRoutine<AuthenticationStatus>(Authenticate(providerType, upsert));
    }

    /// <summary>
    /// Outcomes: CONNECT_FAIL when there is no Uid after connecting; CONFLICT_SWITCH or AUTH_FAIL
    /// after a 409; AUTH_FAIL when the provider isn't authenticated or no account exists. Otherwise
    /// profile data and friends are applied, achievements go to this provider, SUCCESS is yielded,
    /// and the server friend list is fetched.
    /// </summary>
    public IEnumerator Authenticate(ProviderType providerType, bool upsert = false)
    {
        Debug.Log("JalvoZa.Authenticate() provider " + providerType);

        INetworkProvider provider = AddProvider(providerType);

        yield return StartCoroutine(ConnectProvider(provider));
        if (provider.Uid == null)
        {
            Logger.Log("Failed to connect to " + providerType);
            yield return AuthenticationStatus.CONNECT_FAIL;
            yield break;
        }

        // handle sdk's exception throwing if this is a login to attempt switching accounts
        bool hasConflict = false;
		
        // Obtained once and reused. On the server path it is awaited before the request, and it is
        // waited on again further down before its response is read, which also covers the
        // already-linked path where it was never awaited.
        ProfileCall profileCall = provider.GetProfile();
        // If the account already lists this provider's entry, no server request is made and the
        // provider is simply marked authenticated.
        if (Account.Instance != null && Account.Instance.Providers.Contains(provider.ProviderEntry))
        {
            Logger.Log("Provider has already been authenticated.");
            provider.IsAuthenticated = true;
        }
        else
        {
            if (profileCall != null)
            {
                yield return WaitFor(profileCall);
            }

            // The request carries every connected provider from GetProviderList, not only the one
            // being added, together with the caller's upsert flag.
            ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.AuthenticationRequest request 
                = new ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.AuthenticationRequest()
            {
                Upsert = upsert,
                Providers = GetProviderList()
            };
            Logger.Log("Authenticating with request = " + Json.GetJsonString(request));

            yield return WaitFor(_appClient.Authenticate(request,
                response =>
                {
                    // The first successful authentication creates the account from the response;
                    // later ones replace the provider list of the existing account.
                    if (Account.Instance == null)
                    {
                        Account.Init(response.Account as Account);
                    } else {
                        Account.Instance.SetProviders((response.Account as Account).Providers);
                    }
                    provider.IsAuthenticated = true;
                },
            error =>
                {
                    Logger.LogError(string.Format("Auth Failure adding {0} provider: {1}", providerType, error.Message));
                    provider.IsAuthenticated = false;

                    // Only a 409 sets hasConflict; any other error leaves IsAuthenticated false,
                    // which leads to AUTH_FAIL below.
                    if(error.StatusCode == System.Net.HttpStatusCode.Conflict)
                        hasConflict = true;
                }));
        }

        // The handler routine runs to completion first. On true the result is CONFLICT_SWITCH;
        // otherwise the provider is forgotten and the result is AUTH_FAIL.
        if (hasConflict)
        {
            AsyncRoutine<bool> doSwitch = new AsyncRoutine<bool>(_conflictHandler(provider));
            yield return StartCoroutine(doSwitch);
            Logger.Log("Continuing after HandleConflict...");
            hasConflict = false; // standard flow says we attempt it again, but we assume non-conflict here
            if(doSwitch.Value)
                { yield return AuthenticationStatus.CONFLICT_SWITCH; yield break; }
            Logger.Log(string.Format("Provider {0} conflict switch declined", providerType));
            provider.Forget();
            yield return AuthenticationStatus.AUTH_FAIL;
            yield break;
        }

        if (!provider.IsAuthenticated || Account.Instance == null) // account not created or associated. 
        {
            Logger.Log(string.Format("Provider {0} failed to authenticate", providerType));
            // account not authenticated, and no new account created for us to successfully connect with this provider
            yield return AuthenticationStatus.AUTH_FAIL;
            yield break;
        }
        
        if (profileCall != null)
        {
            yield return WaitFor(profileCall);
            // The display name and picture come from this profile when the provider is Facebook,
            // or when the account has no Facebook provider and the call succeeded.
            if (provider.ProviderType == ProviderType.FACEBOOK
                ||(Account.Instance.GetProvider(ProviderType.FACEBOOK) == null // but from anywhere no fb friends present default
                    && profileCall.Success))
            {
                Account.Instance.SetDisplayName(profileCall.Response.DisplayName);
				Account.Instance.PrivateData.Picture = profileCall.Response.Picture;
			}
            // These friends are uploaded in foreground mode, so UpdateFriends sends them as one
            // request whatever their number.
            if (profileCall.Success) 
                yield return StartCoroutine(UpdateFriends(providerType, profileCall.Response.Friends, false));

        }

		// Pushes the account's stored achievement log to the newly authenticated provider only.
		UpdateProviderAchievements(provider, Account.Instance.PublicData.AchievementLog);
		
		// SUCCESS is not the last item yielded, because the GetFriends wait follows it and runs
		// only if the iterator is driven to the end.
		yield return AuthenticationStatus.SUCCESS;
		yield return WaitFor(GetFriends());
    }

    /// <summary>
    /// Sends a "remove" request listing every registered provider except p, so the server unlinks
    /// all the others. Locally only the RENREVEL entry leaves Networks, and that happens before the
    /// account check.
    /// </summary>
    public IEnumerator RemoveProviders(ProviderType p)
    {
        Logger.Log("RemoveProviders keeping " + p);

        List<ProviderEntry<FriendData>> providers = new List<ProviderEntry<FriendData>>();
        foreach (KeyValuePair<ProviderType, INetworkProvider> kvp in Networks)
        {
            if (kvp.Value.ProviderType != p)
                providers.Add(kvp.Value.ProviderEntry);
        }
        Networks.Remove(ProviderType.RENREVEL);

        if (Account.Instance == null)
        {
            Logger.LogError("RemoveProviders called with null Account.Instance.");
            yield break;
        }

        ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.UpdateProvidersRequest request =
            new ApplicationClient<TServerMessage, TAccount, FriendData>.Requests.UpdateProvidersRequest()
            {

                Action = "remove",
                Providers = providers
            };
        Logger.Log("RemoveProviders request = " + Json.GetJsonString(request));
        yield return WaitFor(_appClient.UpdateProviders(
            request,
        Account.Instance.Id,
        Account.Instance.AuthToken,
        response =>
        {
            Logger.Log("RemoveProviders response: " + Json.GetJsonString(response));
        },
        error =>
        {
            Logger.LogError("UpdateProviders error: " + error.Message);
        }
        ));
    }

    public void SetConflictHandler(Func<INetworkProvider, IEnumerator> handler)
    {
        _conflictHandler = handler;
    }

    /// <summary>
    /// Re-authenticates only a provider already linked to an existing account; otherwise the
    /// iterator ends without yielding any status.
    /// </summary>
    public IEnumerator Refresh(ProviderType p)
    {
        Logger.Log("Refresh " + p);

        if (Account.Instance == null || Account.Instance.GetProvider(p) == null)
            yield break;

        yield return StartCoroutine(Authenticate(p));
    }

    /// <summary>
    /// Acts only when Facebook is connected. A successful profile updates the name and picture and
    /// starts a background friends upload, which is chunked and not awaited.
    /// </summary>
    public IEnumerator RefreshFriends()
    {
        Logger.Log("RefreshFriends() - IsConnected = " + IsConnected(ProviderType.FACEBOOK));
        if (IsConnected(ProviderType.FACEBOOK))
        {
            INetworkProvider fb = Networks[ProviderType.FACEBOOK];
            ProfileCall call = fb.GetProfile();
            yield return WaitFor(call);

            if (call.Success)
            {
                Account.Instance.SetDisplayName(call.Response.DisplayName);
				Account.Instance.PrivateData.Picture = call.Response.Picture;
                StartCoroutine(UpdateFriends(fb.ProviderType, call.Response.Friends, true));
            }
        }
    }

    public bool IsConnected(ProviderType pt)
    {
        // True only when the type is registered and its provider is marked authenticated.
        return IsInNetworks(pt) && Networks[pt].IsAuthenticated;
    }

    public bool IsInNetworks(ProviderType pt)
    {
        return Networks.ContainsKey(pt);
    }

    public bool IsValidProvider(ProviderType pt)
    {
        // Account.Instance is read only after IsConnected returns true, and the account must also
        // list the provider's entry.
        return IsConnected(pt) && Account.Instance.Providers.Contains(Networks[pt].ProviderEntry);
    }
    
    /// <summary>
    /// Takes every provider that has a non-null entry. When there is none, a guest RENREVEL
    /// provider with a random GUID Uid is added, so the new account always has at least one
    /// provider.
    /// </summary>
    public IAsyncOp CreateAccount()
    {
        List<ProviderEntry<FriendData>> providers = new List<ProviderEntry<FriendData>>();
        foreach(KeyValuePair<ProviderType, INetworkProvider> kvp in Networks)
        {
            if(kvp.Value.ProviderEntry != null)
                providers.Add(kvp.Value.ProviderEntry);
        }
        if (providers.Count == 0) // none connected, add guest
        {
            RenrevelProvider p = AddProvider(ProviderType.RENREVEL) as RenrevelProvider;
            p.Uid = Guid.NewGuid().ToString();
            providers.Add(p.ProviderEntry);
        }
        return Account.New(providers);
    }
    
    /// <summary>
    /// Get-or-create: the factory runs only the first time a type is requested, and every caller
    /// afterwards shares the same stored instance and its state.
    /// </summary>
    private INetworkProvider AddProvider(ProviderType providerType)
    {
        Logger.Log("AddProvider " + providerType);
        INetworkProvider provider;
        if (!Networks.TryGetValue(providerType, out provider))
        {
            Networks.Add(providerType, ProviderFactory.CreateProvider(providerType));
        }
        Debug.Log("Network count=" + Networks.Count);
        return Networks[providerType];
    }
    
    /// <summary>
    /// Initializes the provider without logging in, unlike ConnectProvider.
    /// </summary>
    public IEnumerator InitializeProvider(ProviderType providerType)
    {
        Logger.Log("JalvoZa.InitializeProvider " + providerType);

        INetworkProvider p = AddProvider(providerType);

        if (p != null)
            yield return WaitFor(p.Initialize());
    }

    public virtual void ReportScore(string boardId, int score)
    {
        // The game server gets the raw board id; networks get it formatted, e.g. "7" becomes
        // "com.fentario.dragonacademy.level.7".
        _appClient.ReportScore(boardId, score);
        boardId = string.Format(ScoreboardIdFormat, boardId);
        Logger.Log(string.Format("JalvoZa.ReportScore() board {0} score {1}", boardId, score));
        // Every registered provider receives the same formatted id, whether or not it is
        // authenticated.
        Networks.Values.ForEach(n =>
        {
            n.ReportScore(boardId, score);
        });
    }

    public void ReportProgress(AchievementSpec spec, int progress, bool unlocked)
    {
        Logger.Log(string.Format("JalvoZa.ReportProgress achievement {0} progress {1} unlocked {2}", spec.Id, progress, unlocked));
        // Progress goes to all registered providers with no filtering.
        Networks.Values.ForEach(n =>
        {
            n.ReportProgress(spec, progress, unlocked);
        });
    }

    public void UpdateProviderAchievements(INetworkProvider provider, AchievementLog achievements)
    {
        Logger.Log("UpdateAchievements " + Json.GetJsonString(achievements));
		// Each record is sent with its stored progress and unlocked flag, in dictionary order.
		foreach(AchievementRecord record in achievements.Achievements.Values) {
			AchievementSpec spec = AchievementSpec.GetSpec(record.Id);
			if(String.IsNullOrEmpty(spec.Story)) // don't report story based achievements just let them fall back to local
				provider.ReportProgress(AchievementSpec.GetSpec(record.Id), record.Progress, record.Unlocked);
		}
	}

    public void ShowAchievements()
    {
        Networks.Values.ForEach(n =>
        {
            n.ShowAchievements();
        });
    }

    public string Picture
    {
        // Null when no account exists.
        get { return Account.Instance == null ? null : Account.Instance.PrivateData.Picture; }
    }
		

    /// <summary>
    /// Returns whatever the provider's Friends gives, or a new empty list when the type isn't
    /// registered or the list is null, so the result is never null.
    /// </summary>
    public List<FriendEntry> GetFriendsFromProvider(ProviderType providerType)
    {
        List<FriendEntry> list = null;
        INetworkProvider provider;
        if(Networks.TryGetValue(providerType, out provider))
            list = provider.Friends;
        return list == null ? new List<FriendEntry>() : list;
    }
    
    /// <summary>
    /// Works like GetFriendsFromProvider but reads NonAppFriends, again never returning null.
    /// </summary>
    public List<FriendEntry> GetNonAppFriendsFromProvider(ProviderType providerType)
    {
        List<FriendEntry> list = null;
        INetworkProvider provider;
        if(Networks.TryGetValue(providerType, out provider))
            list = provider.NonAppFriends;
        return list == null ? new List<FriendEntry>() : list;
    }
}
