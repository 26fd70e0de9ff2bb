/*
 * A dropdown that also tints a separate indicator sprite with the medium shade of the color set
 * named by the chosen value.
 */
using UnityEngine;

public class ColorDropdown : Dropdown {
	public tk2dBaseSprite colorIndicator;

	protected override void SelectListItem(ListItem listItem) {
		
		base.SelectListItem(listItem);
		
		// This runs after the base selection, so selectedListItem is already the new item. Any
		// value other than these five exact names leaves the indicator's color unchanged.
		switch (selectedListItem.data.value) {
		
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
