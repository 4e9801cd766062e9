/*
 * Connects the game to Facebook through the Facebook Unity SDK: it initializes the SDK once, logs
 * the user in, reads the profile and friend list, and posts unlocked achievements and
 * default-board scores. Initialize, Login, RefreshSession and GetProfile return ProviderCalls that
 * are already started, and the caller polls them through Done and Success. Initialization is held
 * in a static call shared by all instances, and the user id and token are read live from the SDK
 * rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class FacebookProvider : AuthProviderBase {

	/// <summary>
	/// When set and non-empty, replaces FBSettings.AppId as the app id passed to FB.Init.
	/// </summary>
	public static string AppId;

	private bool _isConnecting;

	/// <summary>
	/// Holds the last API error code as text, or "OK" when an error carried no code; it is set only
	/// while a profile error is parsed.
	/// </summary>
	public static string StatusCode { get; set; }

	public FacebookProvider() {
		Friends = new List<FriendEntry>();
		NonAppFriends = new List<FriendEntry>();
	}

	/// <summary>
	/// 	Initialize FB.
	/// </summary>
	private class FbInitialize : ProviderCall {
		
		public static FbInitialize Instance { get; set; }

		/// <summary>
		/// Becomes true only in the init callback, so a later Go skips FB.Init and finishes without
		/// setting Success.
		/// </summary>
		private static bool _hasInit;

		public override void Go() {
			base.Go();
			try {
				if(!_hasInit)
                {
                    // Completion arrives through the callback, so Done stays false until the SDK
                    // reports back; a successful init also activates the app.
                    FB.Init(() => {
                        Logger.Log("FB init complete - IsLoggedIn() = " + FB.IsLoggedIn);
                        Success = _hasInit = _isDone = true;
                        FB.ActivateApp();
                    }, string.IsNullOrEmpty(AppId) ? FBSettings.AppId : AppId, FBSettings.Cookie, FBSettings.Logging, FBSettings.Status, FBSettings.Xfbml, FBSettings.FrictionlessRequests);
			    }
				else {
					Logger.Log("FB already initialized");
					_isDone = true;
				}
			}
			catch (Exception e) {
                // An exception from FB.Init ends the call as done with Success false, which lets
                // Initialize start a fresh attempt next time.
                Logger.LogError(e.ToString());
                _isDone = true;
			}
		}
	}

	/// <summary>
	/// 	Activate login and handle response.
	/// </summary>
	private class FbLogin : ProviderCall {

		public override void Go() {
			base.Go();
            FB.Login("public_profile,user_friends,publish_actions", OnAuthorization);
		}

		private void OnAuthorization(FBResult result) {
            if(!string.IsNullOrEmpty(result.Error))
            {
                Logger.LogError("FB Login Error: " + result.Error);
            }

            // Success depends only on the SDK's login state after the callback, so an error
            // reported alongside a live session still counts as a login.
            if(FB.IsLoggedIn)
            {
                Logger.Log(string.Format("Login: user '{0}'", FB.UserId));
                Success = true;
            }
            else
            {
                Logger.Log("Login canceled by user");
            }
			// Done is set on every path, including a cancel, so once the callback fires, pollers
			// do not depend on a timeout.
			_isDone = true;
		}
	}

	/// <summary>
	/// 	Pull name and picture from FB.
	/// </summary>
	private class FbProfileCall : ProfileCall {

		private FacebookProvider _parent;

		public FbProfileCall(FacebookProvider parent) {
			_parent = parent;
		}

		public override void Go() {
            // Response exists before the request, so callers read an empty one when the user is
            // not logged in or the request fails.
            Response = new ProfileResponse();

            if (FB.IsLoggedIn)
            {
                FB.API("/me?fields=id,first_name,email,picture.height(200).width(200),friends.fields(name,installed,picture.height(200).width(200))", Facebook.HttpMethod.GET, delegate(FBResult response)
                {
                    // Done is set before parsing, so if the profile JSON lacks a key read below,
                    // the call still ends, with Success false.
                    _isDone = true;
                    // Any error ends the call; its "code" entry, if there is one, is kept as
                    // StatusCode.
                    if (response.Error != null)
                    {
                        ParseErrorCode(Json.GetDictionaryFromJson<string, object>(response.Error, false));
                        Logger.LogError("ERROR getting Facebook profile: " + response.Text);
                        return;
                    }
                    Logger.Log("FB PROFILE RESPONSE: " + response.Text);


                    Dictionary<string, object> profileMap = Json.GetDictionaryFromJson<string, object>(response.Text, false);

                    Dictionary<string, object> pictureMap = (Dictionary<string, object>)profileMap["picture"];

                    Response.DisplayName = _parent.DisplayName = profileMap["first_name"].ToString();
                    if(pictureMap.ContainsKey("data"))
                    {
                        Response.Picture = _parent.Picture = ((Dictionary<string, object>)pictureMap["data"])["url"].ToString();
                    }

                    Response.Friends = new List<FriendEntry>();

                    // Parse friends.
                    Dictionary<string, object> friendMap = (Dictionary<string, object>)profileMap["friends"];
                    // A friend whose installed flag is false becomes invite-only; for example
                    // "false" parses to false, so InviteOnly is true.
                    if (friendMap.Count > 0 && friendMap.ContainsKey("data"))
                    {
                        object[] values = (object[])friendMap["data"];
                        foreach (object _entry in values)
                        {
                            Dictionary<string, object> entry = (Dictionary<string, object>)_entry;
                            pictureMap = (Dictionary<string, object>)entry["picture"];
                            // Provider is the parent's entry built at this moment, carrying the
                            // current token and user id, or null if no user id is available.
                            FriendEntry friend = new FriendEntry
                            {
                                Uid = entry["id"].ToString(),
                                Name = entry["name"].ToString(),
                                InviteOnly = !bool.Parse(entry["installed"].ToString()),
                                Provider = _parent.ProviderEntry
                            };
                            if(pictureMap.ContainsKey("data"))
                            {
                                friend.Picture = ((Dictionary<string, object>)pictureMap["data"])["url"].ToString();
                            }
                            Response.Friends.Add(friend);
                        }
                    }
                    // All friends go into Response.Friends; NonAppFriends stays the empty list
                    // from the constructor, and the provider's own lists are left as they were.
                    Success = true;
                });
            }
            else
            {
                Logger.Log("User not logged in to Facebook");
                _isDone = true;
            }
		}
	}
	
	public override ProviderCall Initialize() {
		// A new init runs only when none exists or the previous one finished without success; a
		// pending or successful call is returned as it is.
		if (FbInitialize.Instance == null || (FbInitialize.Instance.Done && !FbInitialize.Instance.Success)) {
			FbInitialize.Instance = new FbInitialize();
			FbInitialize.Instance.Go();
		}
		return FbInitialize.Instance;
	}

	public override ProviderCall RefreshSession() {
		// A session already logged in is reported as done and successful.
		if (FB.IsLoggedIn) {
			return new ProviderCall {
				Success = true,
				Done = true
			};
		}
		
		// When offline, no login is attempted and the returned call is already done as a failure.
		if (BaseJalvoZa<ServerMessage, Account>.InternetAvailability != NetworkStatus.ONLINE) {
			Logger.LogError("Network unreachable. Failing FB refresh.");
			return new ProviderCall {
				Success = false,
				Done = true
			};
		}
		
		// With TimeoutMS 1000, Done turns true a second after Go even if the SDK has not answered,
		// while Success stays false unless the callback has run.
		FbLogin call = new FbLogin { TimeoutMS = 1000 };
		call.Go();
		return call;
	}

	/// <summary>
	/// 	Start authentication process, window pops up with a login button from Facebook.
	/// </summary>
	public override ProviderCall Login() {
		HasForgotten = false;
		FbLogin call = new FbLogin();
		call.Go();
		return call;
	}

	public void OnApplicationFocus(bool paused) {
		Logger.Log("OnApplicationFocus - Regained focus: IsLoggedIn = " + FB.IsLoggedIn);
		// Must cancel here, since login popup doesn't generate a dialog response.
		// If there's a dialog (like FB's main FB login), the OnAuthorization below WILL get called
		// and a cancel cannot be detected in my case because sometimes FB is still waiting for response
		// even if app is unpaused.
		if (!paused && _isConnecting && !FB.IsLoggedIn) {
			Logger.Log("User cancelled login");
			IsAuthenticating = _isConnecting = false;
		}
	}

	/// <summary>
	/// Returns whether the error map held a code; the code value is cast to int before it is stored
	/// as text.
	/// </summary>
	private static bool ParseErrorCode(Dictionary<string, object> response) {
		if (response.ContainsKey("code")) {
			StatusCode = ((int)response["code"]).ToString();
			Logger.LogError("FB API Error: code = " + StatusCode);
			return true;
		}
		else {
			StatusCode = "OK";
			return false;
		}
	}

	public override ProfileCall GetProfile() {
		FbProfileCall call = new FbProfileCall(this);
		call.Go();
		return call;
	}

	public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked) {

		// The URL is AssetServer plus html/achievements/ plus the last dot-separated part of the
		// id; for Id "a.b.first_win" it ends in html/achievements/first_win.html.
		string achievementUrl = string.Format("{0}html/achievements/{1}.html", 
		                                       BaseJalvoZa<ServerMessage, Account>.AssetServer,
		                                       spec.Id.Split('.').Last());
		Logger.Log("ReportProgress URL: " + achievementUrl);
		
		// Only unlocked potentially publishes to news feed.
		if (FB.IsLoggedIn && unlocked) {
            // A post is made only for unlocked specs whose Story is empty; the progress value
            // itself is not sent.
            if (string.IsNullOrEmpty(spec.Story))
            {
                FB.API("/me/achievements", Facebook.HttpMethod.POST, response =>
                {
                    if (!string.IsNullOrEmpty(response.Error))
                    {
                        Logger.LogError("FB ReportProgress Error: " + response.Error);
                    }
                    else
                    {
                        Logger.Log("FB ReportProgress response: " + response.Text);
                    }
                }, new Dictionary<string, string>
                {
                    {"achievement", achievementUrl}
                });
            }
		}
	}

	public override void ReportScore(string boardId, int score) {
		// Scores for any board other than DEFAULT_SCOREBOARD are dropped, and post errors are only
		// logged.
		if (FB.IsLoggedIn && boardId == BaseJalvoZa<ServerMessage, Account>.DEFAULT_SCOREBOARD) {
			FB.API("/me/scores", Facebook.HttpMethod.POST, response => {
				if (!string.IsNullOrEmpty(response.Error)) {
					Logger.LogError("FB ReportScore Error: " + response.Error);
				}
			}, new Dictionary<string, string> { 
				{ "score", score.ToString() }
			});
		}
	}

	public override string Uid {
		get {
            // After Forget the id reads as null even while the SDK session is live, until Login
            // clears HasForgotten.
            if (!HasForgotten && FB.IsLoggedIn)
            {
                return FB.UserId;
            }
            return null;
		}
        set {}
	}
	
	public override ProviderType ProviderType { get { return ProviderType.FACEBOOK; } }

	public override string AuthToken { get { 
			return FB.AccessToken;
			} }
	
	public override void Forget ()
	{
		base.Forget ();
		HasForgotten = true;
	}
}
