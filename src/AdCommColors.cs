using System;
using UnityEngine;

/// <summary>
/// Maps each named UI colour to a hex string for rich text and to a Unity Color, kept as two
/// parallel tables that must be edited together.
/// </summary>
public static class AdCommColors {

	public enum EAdCommColors {
		GreyStandard,
		GreyDark,
		RedStandard,
		RedDark,
		GoldStandard,
		GoldDark,
		BlueStandard,
		BlueDark,
		GreenStandard,
		GreenDark,
		PurpleStandard,
		PurpleDark,
		GreenText,
		BlueText,
		RedText,
		GoldText,
		GreyText,
		PurpleText,
	}

	/// <summary>
	/// Returns an empty string for a value with no case, so a new enum member silently yields no
	/// colour until a case is added here.
	/// </summary>
	public static String GetHexColor(EAdCommColors color) {
		var hexColor = String.Empty;

		switch (color) {
			case EAdCommColors.GreyStandard:
				hexColor = GreyStandardHex;
				break;
			case EAdCommColors.GreyDark:
				hexColor = GreyDarkHex;
				break;
			case EAdCommColors.RedStandard:
				hexColor = RedStandardHex;
				break;
			case EAdCommColors.RedDark:
				hexColor = RedDarkHex;
				break;
			case EAdCommColors.GoldStandard:
				hexColor = GoldStandardHex;
				break;
			case EAdCommColors.GoldDark:
				hexColor = GoldDarkHex;
				break;
			case EAdCommColors.BlueStandard:
				hexColor = BlueStandardHex;
				break;
			case EAdCommColors.BlueDark:
				hexColor = BlueDarkHex;
				break;
			case EAdCommColors.GreenStandard:
				hexColor = GreenStandardHex;
				break;
			case EAdCommColors.GreenDark:
				hexColor = GreenDarkHex;
				break;
			case EAdCommColors.PurpleStandard:
				hexColor = PurpleStandardHex;
				break;
			case EAdCommColors.PurpleDark:
				hexColor = PurpleDarkHex;
				break;

			case EAdCommColors.GreenText:
				hexColor = GreenTextHex;
				break;
			case EAdCommColors.BlueText:
				hexColor = BlueTextHex;
				break;
			case EAdCommColors.RedText:
				hexColor = RedTextHex;
				break;
			case EAdCommColors.GoldText:
				hexColor = GoldTextHex;
				break;
			case EAdCommColors.GreyText:
				hexColor = GreyTextHex;
				break;
			case EAdCommColors.PurpleText:
				hexColor = PurpleTextHex;
				break;
		}

		return hexColor;
	}

	/// <summary>
	/// Falls back to a default Color (all zero, fully transparent) for any enum value without a
	/// case.
	/// </summary>
	public static Color GetColor(EAdCommColors color) {
		Color ret = new Color ();

		switch (color) {
		case EAdCommColors.GreyStandard:
				ret = GreyStandard;
			break;
		case EAdCommColors.GreyDark:
				ret = GreyDark;
			break;
		case EAdCommColors.RedStandard:
				ret = RedStandard;
			break;
		case EAdCommColors.RedDark:
				ret = RedDark;
			break;
		case EAdCommColors.GoldStandard:
				ret = GoldStandard;
			break;
		case EAdCommColors.GoldDark:
				ret = GoldDark;
			break;
		case EAdCommColors.BlueStandard:
				ret = BlueStandard;
			break;
		case EAdCommColors.BlueDark:
				ret = BlueDark;
			break;
		case EAdCommColors.GreenStandard:
				ret = GreenStandard;
			break;
		case EAdCommColors.GreenDark:
				ret = GreenDark;
			break;
		case EAdCommColors.PurpleStandard:
				ret = PurpleStandard;
			break;
		case EAdCommColors.PurpleDark:
				ret = PurpleDark;
			break;
		case EAdCommColors.GreenText:
				ret = GreenText;
			break;
		case EAdCommColors.BlueText:
				ret = BlueText;
			break;
		case EAdCommColors.RedText:
				ret = RedText;
			break;
		case EAdCommColors.GoldText:
				ret = GoldText;
			break;
		case EAdCommColors.GreyText:
				ret = GreyText;
			break;
		case EAdCommColors.PurpleText:
				ret = PurpleText;
			break;
		}

		return ret;
	}

	/// <summary>
	/// Each hex entry must match its Color below, whose channels are the hex bytes divided by 255,
	/// e.g. 0x55 = 85, 85 / 255 = 0.33333334.
	/// </summary>
	public static string GreyStandardHex = "#555555"; // 555555
	public static string GreyDarkHex = "#494949"; // 494949
	/// <summary>
	/// GreyLightHex has no enum member and no Color counterpart, so neither lookup can return it.
	/// </summary>
	public static string GreyLightHex = "#7b7c7b"; // 7B7C7B
	public static string RedStandardHex = "#d33343"; // D33343
	public static string RedDarkHex = "#b6202f"; // B6202F
	public static string GoldStandardHex = "#dfae18"; // DFAE18
	public static string GoldDarkHex = "#c49507"; // C49507
	public static string BlueStandardHex = "#3dbcf2"; // 3DBCF2
	public static string BlueDarkHex = "#1d91c3"; // 1D91C3
	public static string GreenStandardHex = "#5bd635"; // 5bd635
	public static string GreenDarkHex = "#41b41e"; // 41b41e
	public static string PurpleStandardHex = "#c53df2"; // c53df2
	public static string PurpleDarkHex = "#9a1bc4"; // 9a1bc4

	/// <summary>
	/// These fields are public and mutable, and the lookups read them at call time, so assigning
	/// one changes every later lookup.
	/// </summary>
	public static Color GreyStandard = new Color (0.33333334f, 0.33333334f, 0.33333334f); // 555555
	public static Color GreyDark = new Color (0.28627452f, 0.28627452f, 0.28627452f); // 494949
	public static Color RedStandard = new Color (0.827451f, 0.2f, 0.2627451f); // D33343
	public static Color RedDark = new Color (0.7137255f, 0.1254902f, 0.18431373f); // B6202F
	public static Color GoldStandard = new Color (0.8745098f, 0.68235296f, 0.09411765f); // DFAE18
	public static Color GoldDark = new Color (0.76862746f, 0.58431375f, 0.02745098f); // C49507
	public static Color BlueStandard = new Color (0.23921569f, 0.7372549f, 0.9490196f); // 3DBCF2
	public static Color BlueDark = new Color (0.11372549f, 0.5686275f, 0.7647059f); // 1D91C3
	public static Color GreenStandard = new Color (0.35686275f, 0.8392157f, 0.20784314f); // 5bd635
	public static Color GreenDark = new Color (0.25490198f, 0.7058824f, 0.11764706f); // 41b41e
	public static Color PurpleStandard = new Color (0.77254903f, 0.23921569f, 0.9490196f); // c53df2
	public static Color PurpleDark = new Color (0.6039216f, 0.105882354f, 0.76862746f); // 9a1bc4



	public static string GreenTextHex = "#67f03d"; // 67F03D
	public static string RedTextHex = "#ff2e43"; // FF2E43
	public static string BlueTextHex = "#4bc9ff"; // 4BC9FF
	public static string GoldTextHex = "#f6c120"; // F6C120
	public static string GreyTextHex = "#cccccc"; // CCCCCC
	public static string PurpleTextHex = "#e56eff"; // E56EFF

	public static Color GreenText = new Color (0.40392157f, 0.9411765f, 0.23921569f); // 67F03D
	public static Color RedText = new Color (1f, 0.18039216f, 0.2627451f); // FF2E43
	public static Color BlueText = new Color (0.29411766f, 0.7882353f, 1f); // 4BC9FF
	public static Color GoldText = new Color (0.9647059f, 0.75686276f, 0.1254902f); // F6C120
	public static Color GreyText = new Color (0.8f, 0.8f, 0.8f); // CCCCCC
	public static Color PurpleText = new Color (0.8980392f, 0.43137255f, 1f); // E56EFF
}
