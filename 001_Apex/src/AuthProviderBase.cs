/*
 * Supplies the shared state and default behavior for login providers: authentication flags, friend
 * lists and profile fields. Its default Initialize, Login and RefreshSession calls finish at once
 * without success. Subclasses override Uid and ProviderType, plus whichever network calls their
 * service supports.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public abstract class AuthProviderBase : INetworkProvider {

	/// <summary>
	/// Set by Forget; a subclass can check it to stop reporting a user id until the next login.
	/// </summary>
	protected bool HasForgotten { get; set; }
	
	protected AuthProviderBase() {}

	// ****************************************************************
	// Abstracts
	// ****************************************************************

	public abstract string Uid { get; set; }

	public abstract ProviderType ProviderType { get; }

	public virtual ProviderCall Initialize() {
		// A DummyProviderCall is already done and leaves Success false, so callers polling Done
		// stop at once and see a failure.
		return new DummyProviderCall();
	}

	public virtual ProviderCall Login() {
		return new DummyProviderCall();
	}

	public virtual ProviderCall RefreshSession() {
		return new DummyProviderCall();
	}

	public virtual ProfileCall GetProfile() {
		return null;
	}

	public virtual void ReportProgress(AchievementSpec spec, int progress, bool unlocked) {}

	public virtual void ReportScore(string boardId, int score) {}

	public virtual void ShowAchievements() {}

	public ProviderEntry<FriendData> ProviderEntry {
		get {
			string uid = Uid;
			// No entry is built without a user id; Data.Uid comes from InternalUid, which equals
			// Uid unless a subclass overrides it.
			return string.IsNullOrEmpty(uid) ? null : new ProviderEntry<FriendData> {
				Provider = ProviderType,
				AuthToken = AuthToken,
				Uid = uid,
				Data = new FriendData {
					Uid = InternalUid,
					Name = DisplayName,
					Picture = Picture
				}
			};
		}
	}
	
	protected class DummyProviderCall : ProviderCall {
		public DummyProviderCall() {
			_isDone  = true;
		}
	}

	public virtual void Forget() {
		IsAuthenticated = IsAuthenticating = false;
		HasForgotten = true;
	}

	public bool IsAuthenticating { get; set; }

	public bool IsAuthenticated { get; set; }

	public List<FriendEntry> Friends { get; set; }

	public List<FriendEntry> NonAppFriends { get; set; }

	public virtual string AuthToken { get; set; }

	public virtual string DisplayName { get; set; }

	public virtual string Picture { get; set; }

	public virtual string InternalUid { get { return Uid; }}	// Optionally overridden.
}
