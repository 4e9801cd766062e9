/*
 * Groups nine fonts, one for bold and one for each coloured outline style, into a lookup keyed by
 * style, and publishes four fixed sets built from LocalizationFont's static fonts. The constructor
 * is protected, so other code uses these sets or a subclass. GetFont is the only read path and
 * returns the font registered for a style, or null.
 */
using System.Collections.Generic;

public class LocalizationFontSet
{
	/// <summary>
	/// Each argument is stored under the style its position names, so swapping two arguments gives
	/// a set where those styles render with each other's fonts.
	/// </summary>
	protected LocalizationFontSet(
		LocalizationFont boldFont,
		LocalizationFont outlineFont,
		LocalizationFont outlineBlueFont,
		LocalizationFont outlineBrownFont,
		LocalizationFont outlineGreenFont,
		LocalizationFont outlineOrangeFont,
		LocalizationFont outlinePurpleFont,
		LocalizationFont outlineRedFont,
		LocalizationFont outlineTurqFont
	) {
		// Each set gets its own dictionary, so sets never share entries.
		_fonts = new Dictionary<LocalizationFont.Style, LocalizationFont>();
		_fonts.Add(LocalizationFont.Style.BOLD, boldFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE, outlineFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_BLUE, outlineBlueFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_BROWN, outlineBrownFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_GREEN, outlineGreenFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_ORANGE, outlineOrangeFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_PURPLE, outlinePurpleFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_RED, outlineRedFont);
		_fonts.Add(LocalizationFont.Style.OUTLINE_TURQ, outlineTurqFont);
	}

	/// <summary>
	/// These are created when LocalizationFontSet is first used, for example when
	/// LocalizedLanguage's fields read SIGNIKA, so they exist before any language holds them.
	/// </summary>
	public static readonly LocalizationFontSet SIGNIKA = new LocalizationFontSet(
		LocalizationFont.SIGNIKA_BOLD,
		LocalizationFont.SIGNIKA_OUTLINE,
		LocalizationFont.SIGNIKA_OUTLINE_BLUE,
		LocalizationFont.SIGNIKA_OUTLINE_BROWN,
		LocalizationFont.SIGNIKA_OUTLINE_GREEN,
		LocalizationFont.SIGNIKA_OUTLINE_ORANGE,
		LocalizationFont.SIGNIKA_OUTLINE_PURPLE,
		LocalizationFont.SIGNIKA_OUTLINE_RED,
		LocalizationFont.SIGNIKA_OUTLINE_TURQ
	);
	public static readonly LocalizationFontSet CHINESE = new LocalizationFontSet(
		LocalizationFont.CHINESE_BOLD,
		LocalizationFont.CHINESE_OUTLINE,
		LocalizationFont.CHINESE_OUTLINE_BLUE,
		LocalizationFont.CHINESE_OUTLINE_BROWN,
		LocalizationFont.CHINESE_OUTLINE_GREEN,
		LocalizationFont.CHINESE_OUTLINE_ORANGE,
		LocalizationFont.CHINESE_OUTLINE_PURPLE,
		LocalizationFont.CHINESE_OUTLINE_RED,
		LocalizationFont.CHINESE_OUTLINE_TURQ
	);
	public static readonly LocalizationFontSet KOREAN = new LocalizationFontSet(
		LocalizationFont.KOREAN_BOLD,
		LocalizationFont.KOREAN_OUTLINE,
		LocalizationFont.KOREAN_OUTLINE_BLUE,
		LocalizationFont.KOREAN_OUTLINE_BROWN,
		LocalizationFont.KOREAN_OUTLINE_GREEN,
		LocalizationFont.KOREAN_OUTLINE_ORANGE,
		LocalizationFont.KOREAN_OUTLINE_PURPLE,
		LocalizationFont.KOREAN_OUTLINE_RED,
		LocalizationFont.KOREAN_OUTLINE_TURQ
	);
	public static readonly LocalizationFontSet JAPANESE = new LocalizationFontSet(
		LocalizationFont.JAPANESE_BOLD,
		LocalizationFont.JAPANESE_OUTLINE,
		LocalizationFont.JAPANESE_OUTLINE_BLUE,
		LocalizationFont.JAPANESE_OUTLINE_BROWN,
		LocalizationFont.JAPANESE_OUTLINE_GREEN,
		LocalizationFont.JAPANESE_OUTLINE_ORANGE,
		LocalizationFont.JAPANESE_OUTLINE_PURPLE,
		LocalizationFont.JAPANESE_OUTLINE_RED,
		LocalizationFont.JAPANESE_OUTLINE_TURQ
	);
	
	/// <summary>
	/// ContainsKey is checked first, so a style that is not listed returns null instead of throwing
	/// KeyNotFoundException. A style mapped to a null font also returns null, and callers cannot
	/// tell the two cases apart.
	/// </summary>
	public LocalizationFont GetFont(LocalizationFont.Style style)
	{
		if (_fonts.ContainsKey(style)) {
		    return _fonts[style];
		}
		return null;
	}
	
	
	
	/// <summary>
	/// The constructor fills this with nine entries. Being protected, subclasses can read it or add
	/// to it.
	/// </summary>
	protected Dictionary<LocalizationFont.Style, LocalizationFont> _fonts;
}
