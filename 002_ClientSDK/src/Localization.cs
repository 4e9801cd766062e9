using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;
using Json = ClientSDK.Utils.Json;

public static class Localization
{
	#region Constants

	public static readonly string RESOURCE_PATH = "Data/Localization/";

	#endregion

	#region Default strings

	private static LanguageStrings _defaultLanguageStrings;
	private static LanguageStrings _currentLanguageStrings;

	/// <summary>
	/// English is loaded before any Init call and stays as the fallback table. CurrentLanguage
	/// reads ENGLISH until Init sets another language.
	/// </summary>
	static Localization()
	{
		// We always want to load the English language for default strings in case a localized string is missing
		_defaultLanguageStrings = LoadLanguageStrings(LocalizedLanguage.ENGLISH);

		// We set the current language to English initially to indicate that no localization has been done yet
		CurrentLanguage = LocalizedLanguage.ENGLISH;
	}

	#endregion

	/// <summary>
	/// Returns the current localized language of the game.
	/// </summary>
	public static LocalizedLanguage CurrentLanguage { get; private set; }
	
	/// <summary>
	/// Sets the display language by key, e.g. "fr".  Falls back to English if the key is unknown.
	/// </summary>
	/// <param name="languageKey"></param>
	/// <param name="exportDiffs"></param>
	public static void Init(string languageKey, bool exportDiffs = false)
	{
		Debug.Log("Localization.Init: " + languageKey);
		
		// An unrecognised key quietly becomes English.
		LocalizedLanguage desiredLanguage = LocalizedLanguage.FindByKey(languageKey);
		if (desiredLanguage == null) {
			desiredLanguage = LocalizedLanguage.ENGLISH;
		}
		
		// If the language file is absent this is null, and every lookup falls through to English.
		_currentLanguageStrings = LoadLanguageStrings(desiredLanguage);
		CurrentLanguage = desiredLanguage;
	}

	private static LanguageStrings LoadLanguageStrings(LocalizedLanguage language)
	{
		string languagePath = RESOURCE_PATH + language.Key;
		TextAsset jsonText = Resources.Load<TextAsset>(languagePath);
		return (jsonText == null) ? null : Json.GetObjectFromJson<LanguageStrings>(jsonText.text);
	}

	#region Strings

	public static LocalizationFont GetFont(LocalizationFont.Style style)
	{
		return CurrentLanguage.GetFont(style);
	}

	/// <summary>
	/// Returns a localized string for a given key, falling back to English and then to the default value.
	/// </summary>
	public static string GetString(string key, string defaultValue = null)
	{
		// Lookup order is current language, then English, then defaultValue. A key that is missing
		// in both tables returns defaultValue, which may be null.
		string languageValue = null;

		if (_currentLanguageStrings != null)
		{
			languageValue = _currentLanguageStrings.GetString(key);
		}

		if (languageValue == null)
		{
			languageValue = _defaultLanguageStrings.GetString(key);
		}

		if (languageValue == null)
		{
			languageValue = defaultValue;
		}

		return languageValue;
	}

	/// <summary>
	/// Returns a localized string for a given key (also substitutes replacement tokens).
	/// </summary>
	public static string GetString(string key, Dictionary<string, string> tokenMap, string defaultValue = null)
	{
		string localizedString = GetString(key, defaultValue);

		if (localizedString != null && tokenMap != null)
		{
			foreach (KeyValuePair<string, string> kvp in tokenMap)
			{
				// Each pair is a plain text replace, run in dictionary order. With {"name":"Ann"},
				// "Hi {name}" becomes "Hi Ann". Tokens with no entry in the map stay in the text.
				localizedString = localizedString.Replace("{" + kvp.Key + "}", kvp.Value);
			}
		}

		return localizedString;
	}

	/// <summary>
	/// Gets the localized string for the class's key/type.
	/// </summary>
	public static string GetLocalizedString(this DataObject obj)
	{
		// GetType().ToString() gives the full type name, including any namespace. A type Sword
		// with Id "Iron" gives "sword.iron".
		var key = obj.GetType().ToString().ToLower() + "." + obj.Id.ToLower();
		return Localization.GetString(key);
	}

	/// <summary>
	/// Gets the localized string for a sub key on the class (usually the same key/type as GetLocalizedString).
	/// </summary>
	public static string GetLocalizedString(this DataObject obj, string subKey, string defaultValue = null)
	{
		// subKey is not lowercased, so it must match the table's case exactly, e.g.
		// "sword.iron.desc".
		var key = obj.GetType().ToString().ToLower() + "." + obj.Id.ToLower() + "." + subKey;
		return Localization.GetString(key, defaultValue);
	}

	#endregion

	public class LanguageStrings
	{
		protected Dictionary<string, string> _strings;

		public LanguageStrings()
		{
		}

		[JsonFx.Json.JsonConstructor]
		public LanguageStrings(Dictionary<string, string> strings)
		{
			_strings = strings;
		}

		public string GetString(string key)
		{
			// Absent keys give null, so GetString can move on to the next fallback.
			return _strings.ContainsKey(key) ? _strings[key] : null;
		}

		public string[] Keys
		{
			get
			{
				// Returns a copy, so changing the array does not change the table.
				var keys = new List<string>(_strings.Keys);
				return keys.ToArray();
			}
		}
	}
}
