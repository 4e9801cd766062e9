/*
 * Provides a fixed set of font pairings, each made of a font definition text asset and a material
 * loaded from Unity Resources, grouped by script family (Signika, Chinese, Japanese, Korean) and
 * by visual style. The static fields are initialized when the type is first used, so all
 * thirty-six pairs are loaded at that moment rather than on demand. Localization.GetFont passes a
 * Style to the current LocalizedLanguage, which returns a LocalizationFont for it.
 */
using UnityEngine;

/// <summary>
/// Instances cannot be changed from outside: both properties have protected setters and are
/// assigned once, in the constructor.
/// </summary>
public class LocalizationFont
{
	#region Definition

	/// <summary>
	/// Style names the look a caller asks for; each colored outline value has a field of the same
	/// color in every family below.
	/// </summary>
	public enum Style
	{
		/// <summary>
		/// NONE is the first member, so it is the value an uninitialized Style field holds.
		/// </summary>
		NONE,
		DEFAULT,
		BOLD,
		OUTLINE,
		OUTLINE_GREEN,
		OUTLINE_BLUE,
		OUTLINE_RED,
		OUTLINE_ORANGE,
		OUTLINE_PURPLE,
		OUTLINE_BROWN,
		OUTLINE_TURQ,
	}

	/// <summary>
	/// Font definition.
	/// </summary>
	public TextAsset Definition { get; protected set; }

	/// <summary>
	/// Font material.
	/// </summary>
	public Material Material { get; protected set; }

	#endregion

	#region Pre-defined fonts

	/* Signika fonts */

	public static readonly LocalizationFont SIGNIKA_BOLD = new LocalizationFont(
		"Fonts/signika_bold",
		"Fonts/SignikaBold");
	/// <summary>
	/// Outline fonts use a different definition asset from the bold font of the same family, so the
	/// bold and outline glyph sets are separate files.
	/// </summary>
	public static readonly LocalizationFont SIGNIKA_OUTLINE = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutline");
	/// <summary>
	/// Every colored outline variant reuses the plain outline definition and differs only in its
	/// material, so the color comes entirely from the material asset.
	/// </summary>
	public static readonly LocalizationFont SIGNIKA_OUTLINE_BLUE = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineBlue");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_GREEN = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineGreen");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_RED = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineRed");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_PURPLE = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlinePurple");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_ORANGE = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineOrange");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_BROWN = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineBrown");
	public static readonly LocalizationFont SIGNIKA_OUTLINE_TURQ = new LocalizationFont(
		"Fonts/signika_outline",
		"Fonts/SignikaOutlineTurq");

	/* Chinese fonts */

	public static readonly LocalizationFont CHINESE_BOLD = new LocalizationFont(
		"Fonts/chinese_bold",
		"Fonts/ChineseBold");
	/// <summary>
	/// The Chinese set follows the same layout as Signika: one bold pair, one outline pair, and
	/// seven colored outlines that share the outline definition.
	/// </summary>
	public static readonly LocalizationFont CHINESE_OUTLINE = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutline");
	public static readonly LocalizationFont CHINESE_OUTLINE_BLUE = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineBlue");
	public static readonly LocalizationFont CHINESE_OUTLINE_GREEN = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineGreen");
	public static readonly LocalizationFont CHINESE_OUTLINE_RED = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineRed");
	public static readonly LocalizationFont CHINESE_OUTLINE_PURPLE = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlinePurple");
	public static readonly LocalizationFont CHINESE_OUTLINE_ORANGE = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineOrange");
	public static readonly LocalizationFont CHINESE_OUTLINE_BROWN = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineBrown");
	public static readonly LocalizationFont CHINESE_OUTLINE_TURQ = new LocalizationFont(
		"Fonts/chinese_outline",
		"Fonts/ChineseOutlineTurq");

	/* Japanese fonts */

	public static readonly LocalizationFont JAPANESE_BOLD = new LocalizationFont(
		"Fonts/japanese_bold",
		"Fonts/JapaneseBold");
	/// <summary>
	/// Japanese fonts repeat that layout with their own definition and material paths.
	/// </summary>
	public static readonly LocalizationFont JAPANESE_OUTLINE = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutline");
	public static readonly LocalizationFont JAPANESE_OUTLINE_BLUE = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineBlue");
	public static readonly LocalizationFont JAPANESE_OUTLINE_GREEN = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineGreen");
	public static readonly LocalizationFont JAPANESE_OUTLINE_RED = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineRed");
	public static readonly LocalizationFont JAPANESE_OUTLINE_PURPLE = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlinePurple");
	public static readonly LocalizationFont JAPANESE_OUTLINE_ORANGE = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineOrange");
	public static readonly LocalizationFont JAPANESE_OUTLINE_BROWN = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineBrown");
	public static readonly LocalizationFont JAPANESE_OUTLINE_TURQ = new LocalizationFont(
		"Fonts/japanese_outline",
		"Fonts/JapaneseOutlineTurq");

	/* Korean fonts */

	public static readonly LocalizationFont KOREAN_BOLD = new LocalizationFont(
		"Fonts/korean_bold",
		"Fonts/KoreanBold");
	/// <summary>
	/// Korean fonts do the same, giving nine instances per family and thirty-six in total.
	/// </summary>
	public static readonly LocalizationFont KOREAN_OUTLINE = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutline");
	public static readonly LocalizationFont KOREAN_OUTLINE_BLUE = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineBlue");
	public static readonly LocalizationFont KOREAN_OUTLINE_GREEN = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineGreen");
	public static readonly LocalizationFont KOREAN_OUTLINE_RED = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineRed");
	public static readonly LocalizationFont KOREAN_OUTLINE_PURPLE = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlinePurple");
	public static readonly LocalizationFont KOREAN_OUTLINE_ORANGE = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineOrange");
	public static readonly LocalizationFont KOREAN_OUTLINE_BROWN = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineBrown");
	public static readonly LocalizationFont KOREAN_OUTLINE_TURQ = new LocalizationFont(
		"Fonts/korean_outline",
		"Fonts/KoreanOutlineTurq");

	#endregion

	/// <summary>
	/// The constructor is protected, so fonts exist only as these fields or in subclasses; callers
	/// get them through the statics or through Localization.GetFont.
	/// </summary>
	protected LocalizationFont(string definitionPath, string materialPath)
	{
		// Resources.Load resolves the path under a Resources folder, without a file extension, and
		// returns null when nothing is found; that null is stored as is, with no check here.
		this.Definition = Resources.Load<TextAsset>(definitionPath);
		this.Material = Resources.Load<Material>(materialPath);
	}
}
