using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;

/// <summary>
/// Game Center through Unity's Social API: the local user signs in, and scores and achievement
/// progress go to the boards and achievements named by the ids the game uses.
/// </summary>
public class GameCenterProvider : AuthProviderBase {

	public GameCenterProvider() {
		Friends = new List<FriendEntry>();
		NonAppFriends = new List<FriendEntry>();
	}

	/// <summary>
	/// 	Sign the local user in; Done on every answer, Success only when signed in.
	/// </summary>
	private class GameCenterLogin : ProviderCall {

		public override void Go() {
			base.Go();
			Social.localUser.Authenticate(success => {
				Logger.Log("Game Center login: " + success);
				Success = success;
				_isDone = true;
			});
		}
	}

	public override ProviderCall Login() {
		HasForgotten = false;
		GameCenterLogin call = new GameCenterLogin();
		call.Go();
		return call;
	}

	public override void ReportScore(string boardId, int score) {
		if (Uid != null) {
			Social.ReportScore(score, boardId, success => Logger.Log("Game Center ReportScore " + boardId + ": " + success));
		}
	}

	public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked) {
		if (Uid == null) {
			return;
		}

		// Incremental achievements report the share of the goal reached, others only the unlock.
		if (spec.Incremental) {
			Social.ReportProgress(spec.Id, 100.0 * Mathf.Min(progress, spec.Goal) / Mathf.Max(spec.Goal, 1), success => {});
		}
		else if (unlocked) {
			Social.ReportProgress(spec.Id, 100.0, success => {});
		}
	}

	public override void ShowAchievements() {
		if (Uid != null) {
			Social.ShowAchievementsUI();
		}
	}

	public override ProviderType ProviderType { get { return ProviderType.IOS; } }

	public override string Uid {
		get {
			return !HasForgotten && Social.localUser.authenticated ? Social.localUser.id : null;
		}
		// Ignored; the id always comes from Game Center.
		set {}
	}
}
