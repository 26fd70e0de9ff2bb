/*
 * Styles a user button from a JSON settings node: it sets the name label, widens the sliced
 * background to fit the name, tints the background and icon from the color name, and then fits the
 * box collider to the new width.
 */
using UnityEngine;
using SimpleJSON;

public class UsersButton : MonoBehaviour {

    public tk2dTextMesh userLabel;
    public tk2dBaseSprite icon;
    public tk2dSlicedSprite background;
	
	public BoxCollider boxCollider;
	
	public void SetUser(JSONNode userSettings)
	{
        if(userSettings != null){
			// The label text and the width measurement both use the name converted implicitly from
			// the JSON node.
			userLabel.text = userSettings["name"];
			const float paddingX = 40f;
			const float borderX = 2f;
			Bounds bounds = userLabel.GetEstimatedMeshBoundsForString(userSettings["name"]);
			// Width = 160 base + text width + 40 padding + 2 border, so a 100-unit name gives 302;
			// the background shifts 2 right and sits at z = -1.
			background.dimensions = new Vector2(160f + bounds.size.x + paddingX + borderX, background.dimensions.y);
			background.transform.localPosition = new Vector3(borderX, 0f, -1f);
			
			// Set background and icon color
	        switch((string)userSettings["color"])
	        {
	            case "Orange":
	                background.color = Colors.GetColor(ColorSet.Orange, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Orange, ColorShade.Dark);
	                break;
	            case "Red":
	                background.color = Colors.GetColor(ColorSet.Red, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Red, ColorShade.Dark);
	                break;
				case "Blue":
	                background.color = Colors.GetColor(ColorSet.Blue, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Blue, ColorShade.Dark);
	                break;
				case "Green":
	                background.color = Colors.GetColor(ColorSet.Green, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Green, ColorShade.Dark);
	                break;
	            case "Pink":
	                background.color = Colors.GetColor(ColorSet.Pink, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Pink, ColorShade.Dark);
	                break;
	            default:
	                background.color = Colors.GetColor(ColorSet.Orange, ColorShade.Medium);
	                icon.color = Colors.GetColor(ColorSet.Orange, ColorShade.Dark);
	                break;
	        }
		}else{
			// A null node gives a blank, base-width button with fixed colors and no border offset.
			userLabel.text = string.Empty;
			background.dimensions = new Vector2(160f, background.dimensions.y);
			background.transform.localPosition = new Vector3(0, 0f, -1f);
			
			// Set background and icon color
            background.color = new Color(240 / 255f, 245 / 255f, 247 / 255f);
            icon.color = new Color(24f / 255f, 117f / 255f, 135f / 255f);
		}
		
		// The collider matches the background width and is centered at -width/2, covering x from
		// -width to 0; a width of 302 gives a center of -151.
		boxCollider.size = new Vector3(background.dimensions.x, boxCollider.size.y, boxCollider.size.z);
		boxCollider.center = new Vector3(-background.dimensions.x * 0.5f, boxCollider.center.y, boxCollider.center.z);
	}
}
