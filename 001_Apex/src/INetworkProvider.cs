using System.Collections.Generic;
using ClientSDK.Renrevel;

/// <summary>
/// One social network the player signs in with (guest, Facebook, Game Center, Steam), as the social
/// layer keeps it in its provider table.
/// </summary>
public interface INetworkProvider {

	/// <summary>
	/// The player's id on the network; null while nobody is signed in.
	/// </summary>
	string Uid { get; }

	ProviderType ProviderType { get; }

	ProviderCall Initialize();

	ProviderCall Login();

	/// <summary>
	/// Name, picture and friends of the signed-in player; null where the network has none.
	/// </summary>
	ProfileCall GetProfile();

	bool IsAuthenticating { get; }

	bool IsAuthenticated { get; set; }

	void Forget();

	ProviderEntry<FriendData> ProviderEntry { get; }

	List<FriendEntry> Friends { get; }

	List<FriendEntry> NonAppFriends { get; }

	void ReportScore(string boardId, int score);

	void ReportProgress(AchievementSpec spec, int progress, bool unlocked);

	void ShowAchievements();
}
