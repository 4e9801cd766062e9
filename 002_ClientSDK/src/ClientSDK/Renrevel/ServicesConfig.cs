using System;


namespace ClientSDK.Renrevel
{
	// Services Config Class 
	public class ServicesConfig
	{
		// Ctor
		public ServicesConfig(
			string serverAddress,
			string apiPath,
			int appId,
			string accessId,
			string secretId,
			bool useCompression,
			string platform)
		{
			// AppName and AppBuildId are not set here and stay null until assigned. Debug has only
			// a private setter and is never set, so it stays false.
			ServerAddress = serverAddress;
			ApiPath = apiPath;
			AppId = appId;
			AccessId = accessId;
			SecretId = secretId;
			UseCompression = useCompression;
			Platform = platform;
		}

		// Server name
		public string ServerAddress { get; private set; }

		// The API path
		public string ApiPath { get; private set; }

		// The app id
		public int AppId { get; private set; }

		// The name of the app
		public string AppName { get; set; }

		// The build id of the app
		public string AppBuildId { get; set; }

		// The client Access ID
		public string AccessId { get; private set; }

		// The local Secret ID
		public string SecretId { get; private set; }

		// If the client should compress the requests
		public bool UseCompression { get; private set; }

		// The client platform
		public string Platform { get; private set; }

		// The debug override flag
		public bool Debug { get; private set; }

		// Helper function to normalize the server url when sending requests
		public string ServerUrl
		{
			get
			{
				// A trailing slash is added only when missing, so "srv" and "srv/" both become
				// "srv/". ServerAddress must not be null, or EndsWith throws.
				return (ServerAddress.EndsWith("/") ? ServerAddress : ServerAddress + "/");
			}
		}
	}
}
