/*
 * Pairs a ProviderCall with the profile result it fills: display name, picture and friend lists,
 * which start empty rather than null.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class ProfileResponse {
	
	public string DisplayName;
	public string Picture;

	public List<FriendEntry> Friends;
	public List<FriendEntry> NonAppFriends;
	
	public ProfileResponse() {
		Friends = new List<FriendEntry>();
		NonAppFriends = new List<FriendEntry>();
	}
}

public class ProfileCall : ProviderCall {
	
	public ProfileCall() {}

	public ProfileResponse Response { get; set; }
}
