/*
 * Loads static definition tables into DataCache, one cache per type, from JSON. It prefers a
 * gzip-compressed copy saved in LocalStorage and falls back to text assets under the Data resource
 * folder. Init creates one persistent instance, which fills the caches at once and, unless
 * localOnly, starts a server download. ConditionallyRefresh is meant to be called repeatedly: it
 * repopulates when a refresh is pending and otherwise checks the server once more than
 * s_pollFreqMin minutes have passed. The static lookups then read the cached specs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;
using System.Linq;

public partial class StaticData : BaseScript
{
	private const string DL_PREPEND = "download_";
	private const string DL_RECORD = "downloads_hash";
	private const string RESOURCE_FOLDER = "Data";

	private static StaticData s_instance;
	private static DateTime s_lastPoll;
	/// <summary>
	/// Poll interval in minutes, compared with the time elapsed since s_lastPoll.
	/// </summary>
	private static int s_pollFreqMin = 60;

    public static GameSettings GameSettings { get; private set; }
	public static TutorialSettings TutorialSettings { get; private set; }

    public static void Init(bool localOnly)
    {
		if ( s_instance == null )
		{
            var go = new GameObject( "Static Data" );
            GameObject.DontDestroyOnLoad( go );
            
            s_instance = go.AddComponent<StaticData>();
            s_instance.Initialize( localOnly );
        }
	}

    public static bool HasData
    {
        get 
        {
            return (s_instance != null) && s_instance.Loaded;
        }
    }

    /// <summary>
    /// Init must have run first, since s_instance is used without a null check. A pending refresh
    /// takes priority over polling, and each server check resets the poll clock.
    /// </summary>
    public static void ConditionallyRefresh() 
    {
        if (s_instance.PendingRefresh)
        {
            s_instance.PopulateData(); 
        }
        else if ((DateTime.UtcNow - s_lastPoll).TotalMinutes > s_pollFreqMin)
        {
            s_instance.CheckServer();
            s_lastPoll = DateTime.UtcNow;
        }
    }

	public static List<ItemSpec> GetAllItemSpecs()
	{
		List<ItemSpec> allItems = new List<ItemSpec>();
		allItems.AddRange( GetAsItemSpecs<CraftingSpec>() );
		allItems.AddRange ( GetAsItemSpecs<WeaponSpec>() );
		allItems.AddRange( GetAsItemSpecs<TrapSpec>() );

		return allItems;
	}

	/// <summary>
	/// Rebuilds the full list from the three item caches on every call and keeps the entries that
	/// are T.
	/// </summary>
	public static List<T> GetSpecsOfType<T>() where T : ItemSpec
	{
		List<T> validSpecs = new List<T>();
		List<ItemSpec> allSpecs = GetAllItemSpecs();
		
		foreach ( ItemSpec itemSpec in allSpecs )
		{
			if ( itemSpec is T )
			{
				validSpecs.Add( itemSpec as T );
			}
		}

		return validSpecs;
	}

	private static List<ItemSpec> GetAsItemSpecs<T>() where T : ItemSpec
	{
		List<T> itemSpecs = DataCache.Find<T>().ToList();
		List<ItemSpec> returnItems = new List<ItemSpec>();
		foreach ( T itemSpec in itemSpecs )
		{
			returnItems.Add( itemSpec );
		}

		return returnItems;
	}

    public bool Loaded { get; protected set; }
    public bool PendingRefresh { get; protected set; }

    public void Start()
    {
        // A StaticData added other than through Init destroys its GameObject, leaving the instance
        // created by Init as the only one.
        if (s_instance != this)
        {
            Destroy (this.gameObject);
            return;
        }

        s_lastPoll = DateTime.UtcNow;
    }

    public void Initialize(bool localOnly)
    {
		DontDestroyOnLoad(gameObject);
		
		if ( localOnly )
		{
			// Local-only mode removes the stored DL_RECORD entry, but RefreshCache still passes
			// localOnly false, so files already downloaded are still read.
			LocalStorage.Instance.DeleteKey( DL_RECORD );
		}

		PopulateData();
		
		if (!localOnly)
		{
	        StartCoroutine(LoadStaticDataFromServer());
		}
    }

    public void CheckServer()
    {
        StartCoroutine(LoadStaticDataFromServer());
    }

    public void PopulateData()
    {
		Debug.Log("StaticData.PopulateData");
        // Loaded stays false while the caches are rebuilt, so HasData reports false until every
        // table and the tutorial settings have been read.
        Loaded = false;
        
		RefreshCache<Zombien>( "zombiens" );
		RefreshCache<CraftingSpec>( "defenses" );
		RefreshCache<TrapSpec>( "traps" );
		RefreshCache<WeaponSpec>( "weapons" );
		RefreshCache<Hero>( "heroes" );
		RefreshCache<AchievementSpec>( "achievements" );
		RefreshCache<Product>( "products" );

		TutorialSettings = GetDataFile<TutorialSettings>( "tutorial", RESOURCE_FOLDER, false );
        Loaded = true;
        PendingRefresh = false;
    }

    private void RefreshCache<T>( string filename ) 
		where T : class, DataObject
	{
		var staticItems = GetDataFile<T[]>( filename, RESOURCE_FOLDER, false );
		// The type's cache is cleared before the new items are added, so a reload replaces its
		// entries instead of appending to them.
		DataCache.Clear<T>();
		DataCache.Add<T>( staticItems );
		Debug.Log( "StaticData: " + filename + ": " + DataCache.Find<T>().Count );
	}

	/// <summary>
	/// Checks local storage, then the resource folder, for the file and parses the first one found.
	/// </summary>
	/// <returns>The parsed object, or null if no file was found or it could not be parsed.</returns>
	/// <param name="id">Identifier.</param>
	public static T GetDataFile<T>( string id, string resourceFolder, bool localOnly )
		where T : class
	{
		// Load the file from resources
		T returnVal = null;

		try
		{
			//Check local storage
			if (!localOnly)
			{
				// Downloaded copies live under the prefixed key, for example download_weapons, and
				// hold gzip-compressed JSON text.
				string key = DL_PREPEND + id;
				var storedString = LocalStorage.Instance.LoadString(key);
				
				// A download that parses to null, or fails to decompress or parse, falls through to
				// the bundled resource.
				if (!string.IsNullOrEmpty( storedString ))
				{
					try
					{
						string unzipped = GZip.Decompress( storedString );
						returnVal = Json.GetObjectFromJson<T>( unzipped );
					}
					catch ( Exception e )
					{
						Debug.LogException(e);
					}
				}
			}

			//Check Resources Folder
			if ( returnVal == null )
			{
				// For id weapons and folder Data, this loads the TextAsset at Resources path
				// Data/weapons.
				string resourcePath = resourceFolder + "/" + id;

				var textAsset = (TextAsset)Resources.Load( resourcePath, typeof( TextAsset ) );
				if ( textAsset != null )
				{
					returnVal = Json.GetObjectFromJson<T>( textAsset.text );
				}
			}
		}
		catch ( Exception e )
		{
			Debug.LogException(e);
		}

		return returnVal;
	}

	private List<T> GetDataFiles<T>( string rootName, string resourceFolder, bool localOnly = false )
		where T : class
	{
		var compiledFiles = new List<T>();
		T fileLoad = null;

		for (int i = 1; ; i++)
		{
			// Files are numbered from 1 with four digits, so root levels reads levels_0001, then
			// levels_0002, and stops at the first number that has no file.
			fileLoad = GetDataFile<T>( rootName + "_" + i.ToString("D4"), resourceFolder, localOnly );
			if ( fileLoad != null )
			{
				compiledFiles.Add( fileLoad );
			}
			else
			{
				break;
			}
		}

		if ( compiledFiles.Count > 0 )
		{
			return compiledFiles;
		}

		// An empty result is returned as null, not as an empty list.
		return null;
	}

	private void DeleteFile(string id)
	{
		LocalStorage.Instance.DeleteKey(DL_PREPEND + id);
	}

	private void DeleteFiles(string rootName)
	{
		// Deletes downloaded numbered files in order and stops at the first missing number, so any
		// files after a gap stay stored.
		for (int i = 1; ; i++)
		{
			if (LocalStorage.Instance.HasKey(DL_PREPEND + rootName + "_" + i.ToString("D4")))
			{
				LocalStorage.Instance.DeleteKey(DL_PREPEND + rootName + "_" + i.ToString("D4"));
			}
			else
			{
				break;
			}
		}
	}
}

/// GameSettings Stuff
public class GameSettings 
{
}
