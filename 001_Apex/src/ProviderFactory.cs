/*
 * Maps a ProviderType to a new provider instance; both Steam types get a SteamProvider, and any
 * other type is logged and returns null to the caller.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;

/// <summary>
/// Communicates with all network providers we support.
/// </summary>
public class ProviderFactory {
	
	public static INetworkProvider CreateProvider(ProviderType type) {
		switch(type) {
		case ProviderType.RENREVEL:
			return new RenrevelProvider();
		case ProviderType.FACEBOOK:
			return new FacebookProvider();
		case ProviderType.IOS:
			return new GameCenterProvider();
		case ProviderType.STEAM_32:
		case ProviderType.STEAM_64:
			return new SteamProvider();
		default:
			Logger.LogError("Invalid provider type " + type);
			return null;
		}
	}
}
