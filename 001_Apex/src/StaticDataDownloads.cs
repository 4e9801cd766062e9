using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

public partial class StaticData
{
	/// <summary>
	/// Milliseconds that one data file download may take.
	/// </summary>
	private const int DL_TIMEOUT = 30000;

	/// <summary>
	/// Asks the server which data files it has and downloads each one whose version differs from the
	/// one recorded under DL_RECORD, keeping it compressed under download_&lt;id&gt;, where GetDataFile
	/// looks first; a file the server no longer lists is deleted. PendingRefresh then tells
	/// ConditionallyRefresh to rebuild the caches. A failed call leaves the data as it was.
	/// </summary>
	private IEnumerator LoadStaticDataFromServer()
	{
		ApplicationSettings settings = null;
		var settingsCall = AppController.AppClient.GetSettings( response => settings = response.Settings,
			error => Debug.LogWarning( "StaticData: no settings from the server: " + error.Message ) );
		yield return WaitFor( settingsCall );

		if ( settings == null || settings.Data == null )
		{
			yield break;
		}

		var record = LocalStorage.Instance.LoadObject<Dictionary<string, string>>( DL_RECORD ) ?? new Dictionary<string, string>();
		int downloads = 0;
		foreach ( var file in settings.Data )
		{
			string version = null;
			string recorded;
			if ( settings.Versions != null )
			{
				settings.Versions.TryGetValue( file.Key, out version );
			}
			if ( record.TryGetValue( file.Key, out recorded ) && recorded == version && LocalStorage.Instance.HasKey( DL_PREPEND + file.Key ) )
			{
				continue;
			}

			JsonData data = null;
			var download = AppController.AppClient.GetDataFile( BuildConfig.ActiveConfig.AssetServer + file.Value, response => data = response,
				error => Debug.LogWarning( "StaticData: download of " + file.Key + " failed: " + error.Message ), DL_TIMEOUT );
			yield return WaitFor( download );

			if ( data != null )
			{
				LocalStorage.Instance.StoreString( DL_PREPEND + file.Key, GZip.Compress( data.Value ) );
				record[file.Key] = version;
				downloads++;
			}
		}

		foreach ( var id in new List<string>( record.Keys ) )
		{
			if ( !settings.Data.ContainsKey( id ) )
			{
				DeleteFile( id );
				record.Remove( id );
			}
		}
		LocalStorage.Instance.StoreObject( DL_RECORD, record );

		Debug.Log( "StaticData: " + downloads + " of " + settings.Data.Count + " data files downloaded from the server" );
		if ( downloads > 0 )
		{
			PendingRefresh = true;
		}
	}
}
