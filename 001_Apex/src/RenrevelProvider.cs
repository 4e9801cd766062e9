/*
 * Represents the game's own account service: its Uid is a plain stored value that Forget clears,
 * and reporting achievement progress does nothing on the client.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System.Collections.Generic;

public class RenrevelProvider : AuthProviderBase {

	public RenrevelProvider() {
		Friends = new List<FriendEntry>();
		NonAppFriends = new List<FriendEntry>();
	}

	public override void ReportProgress(AchievementSpec spec, int progress, bool unlocked) {
		// Noop, server will handle this contact.
	}
	
	public override ProviderType ProviderType { get { return ProviderType.RENREVEL; } }
	
	public override void Forget() {
		base.Forget();
		// Clearing Uid also makes ProviderEntry return null.
		Uid = null;
	}
	
	public override string Uid { get; set; }
}
