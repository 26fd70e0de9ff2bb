/*
 * Holds a fixed palette and turns a color set plus a shade into a Color by building a string key
 * from the two enum names. Each channel is written as a 0–255 integer and divided by 255 to give
 * Unity's 0–1 range.
 */
using System.Collections.Generic;
using UnityEngine;

public class Colors {

	/// <summary>
	/// These three white shades are not in the dictionary, so GetColor cannot return them.
	/// </summary>
	public static Color WhiteLight = new Color(251f / 255f, 246f / 255f, 227f / 255f);
	public static Color WhiteMedium = new Color(241f / 255f, 236f / 255f, 217f / 255f);
	public static Color WhiteDark = new Color(208f / 255f, 201f / 255f, 175f / 255f);
	
	/// <summary>
	/// Each key is a set name followed by a shade name, with four shades per set. For example,
	/// "Blue" + "Dark" gives "BlueDark".
	/// </summary>
	public static Dictionary<string, Color> myColors = new Dictionary<string, Color> () {
		{"OrangeLight", new Color(251f / 255f, 213f / 255f, 55f / 255f)},
		{"OrangeMedium", new Color(249f / 255f, 157f / 255f, 62f / 255f)},
		{"OrangeDark", new Color(224f / 255f, 135f / 255f, 42f / 255f)},
		{"OrangeDarker", new Color(203f / 255f, 99f / 255f, 37f / 255f)},
		{"RedLight", new Color(250f / 255f, 170f / 255f, 63f / 255f)},
		{"RedMedium", new Color(209f / 255f, 62f / 255f, 36f / 255f)},
		{"RedDark", new Color(181f / 255f, 45f / 255f, 22f / 255f)},
		{"RedDarker", new Color(157f / 255f, 46f / 255f, 26f / 255f)},
		{"BlueLight", new Color(170f / 255f, 235f / 255f, 238f / 255f)},
		{"BlueMedium", new Color(81f / 255f, 178f / 255f, 182f / 255f)},
		{"BlueDark", new Color(61f / 255f, 153f / 255f, 157f / 255f)},
		{"BlueDarker", new Color(46f / 255f, 131f / 255f, 134f / 255f)},
		{"PinkLight", new Color(234f / 255f, 157f / 255f, 182f / 255f)},
		{"PinkMedium", new Color(174f / 255f, 44f / 255f, 87f / 255f)},
		{"PinkDark", new Color(148f / 255f, 26f / 255f, 66f / 255f)},
		{"PinkDarker", new Color(133f / 255f, 22f / 255f, 59f / 255f)},
		{"GreenLight", new Color(220f / 255f, 243f / 255f, 169f / 255f)},
		{"GreenMedium", new Color(186f / 255f, 216f / 255f, 117f / 255f)},
		{"GreenDark", new Color(153f / 255f, 181f / 255f, 88f / 255f)},
		{"GreenDarker", new Color(145f / 255f, 168f / 255f, 94f / 255f)},
		{"GreyLight", new Color(220f / 255f, 220f / 255f, 220f / 255f)},
		{"GreyMedium", new Color(186f / 255f, 186f / 255f, 186f / 255f)},
		{"GreyDark", new Color(153f / 255f, 153f / 255f, 153f / 255f)},
		{"GreyDarker", new Color(94f / 255f, 94f / 255f, 94f / 255f)}
	};
	
	public static Color GetColor(ColorSet colorSet, ColorShade colorShade) {
		// The enum names must match the key spelling exactly. A set and shade pair with no entry
		// makes the dictionary indexer throw KeyNotFoundException.
		return myColors[colorSet.ToString() + colorShade.ToString()];
	}
}
