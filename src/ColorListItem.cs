/*
 * A list row that does the base label and highlight setup and then tints its own indicator sprite
 * with the medium shade named by its option value.
 */
using UnityEngine;

public class ColorListItem : ListItem {
	public tk2dBaseSprite colorIndicator;

	public override void Setup(OptionData optionData, int width, ColorSet colorSet) {
		
		base.Setup(optionData, width, colorSet);
		
		// Only these five exact, case-sensitive names match. Any other value keeps the sprite's
		// existing color.
		switch (optionData.value) {
		
		case "Orange":
			colorIndicator.color = Colors.GetColor(ColorSet.Orange, ColorShade.Medium);
			break;
		
		case "Red":
			colorIndicator.color = Colors.GetColor(ColorSet.Red, ColorShade.Medium);
			break;
		
		case "Blue":
			colorIndicator.color = Colors.GetColor(ColorSet.Blue, ColorShade.Medium);
			break;
		
		case "Green":
			colorIndicator.color = Colors.GetColor(ColorSet.Green, ColorShade.Medium);
			break;
		
		case "Pink":
			colorIndicator.color = Colors.GetColor(ColorSet.Pink, ColorShade.Medium);
			break;
		}
	}
}
