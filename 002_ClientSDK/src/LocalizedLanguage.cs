/*
 * Defines a closed set of languages as StringEnum instances, each with a key, a display name and a
 * font set. The five European languages share SIGNIKA, while Chinese, Japanese and Korean each get
 * their own set. GetFont forwards style lookups to that set, and FindByKey carries JsonFx's
 * factory attribute for turning a key string back into an instance.
 */
using System;
using JsonFx.Json;

public class LocalizedLanguage : StringEnum {	
	public static readonly LocalizedLanguage ENGLISH = new LocalizedLanguage("english", "English", LocalizationFontSet.SIGNIKA);
	public static readonly LocalizedLanguage FRENCH = new LocalizedLanguage("french", "French", LocalizationFontSet.SIGNIKA);
	public static readonly LocalizedLanguage ITALIAN = new LocalizedLanguage("italian", "Italian", LocalizationFontSet.SIGNIKA);
	public static readonly LocalizedLanguage GERMAN = new LocalizedLanguage("german", "German", LocalizationFontSet.SIGNIKA);
	public static readonly LocalizedLanguage SPANISH = new LocalizedLanguage("spanish", "Spanish", LocalizationFontSet.SIGNIKA);
	public static readonly LocalizedLanguage CHINESE = new LocalizedLanguage("chinese", "Chinese", LocalizationFontSet.CHINESE);
	public static readonly LocalizedLanguage JAPANESE = new LocalizedLanguage("japanese", "Japanese", LocalizationFontSet.JAPANESE);
	public static readonly LocalizedLanguage KOREAN = new LocalizedLanguage("korean", "Korean", LocalizationFontSet.KOREAN);
	

    /// <summary>
    /// Several languages can hold the same set object. It is null only if a subclass passes null.
    /// </summary>
    protected LocalizationFontSet _fontSet;

	protected LocalizedLanguage(String key, String name, LocalizationFontSet fontSet) : base(key, name) {
	    _fontSet = fontSet;
	}
	
	/// <summary>
	/// Returns null both when no set is attached and when the set lacks the style.
	/// </summary>
	public LocalizationFont GetFont(LocalizationFont.Style style)
	{
	    if (_fontSet != null)
    	    return _fontSet.GetFont(style);
    	return null;
	}
	
    /// <summary>
    /// The new modifier hides the base lookup so callers get a typed LocalizedLanguage. GenericEnum
    /// performs the search.
    /// </summary>
    [JsonFactoryMethod]
	public static new LocalizedLanguage FindByKey(string key) {
		return GenericEnum<string>.FindByKey<LocalizedLanguage>(key);
	}
	
	/// <summary>
	/// Also hides the base member so it returns a typed array.
	/// </summary>
	public static new LocalizedLanguage[] Values {
		get { return GenericEnum<string>.GetEnumValues<LocalizedLanguage>(); }
	}
}
