/*
 * A clickable list row that stores its option, fits its label to the given width and shows a
 * colored highlight only while selected.
 */
using UnityEngine;

public class ListItem : tk2dUIItem {
	
	int _width;
	
	ColorSet _colorSet;
	
	OptionData _data;
	
	public tk2dTextMesh textMesh;
	
	public tk2dSlicedSprite highlight;
	
	bool _selected = false;
	
	public OptionData data {
		get {
			return _data;
		}
	}
	
	public bool selected {
		get {
			return _selected;
		}
		set {
			_selected = value;
			// The highlight's visibility follows the selection directly. Setup resets it to
			// hidden.
			highlight.renderer.enabled = _selected;
		}
	}
	
	public virtual void Setup(OptionData optionData, int width, ColorSet colorSet) {
		
		_data = optionData;
		_width = width;
		
		_colorSet = colorSet;
		
		// The GameObject is renamed after the label; for example, the label Red gives Item-Red.
		name = "Item-" + _data.label;
		
		// Truncate text that is too long
		// 2 * horizontal padding = width of textMesh
		int maxTextWidth = _width - (int)textMesh.transform.localPosition.x * 2;
		textMesh.text = TextUtils.TruncateStringToFitWidth(textMesh, _data.label, maxTextWidth, "...");
		
		highlight.dimensions = new Vector2(_width, highlight.dimensions.y);
		highlight.color = Colors.GetColor(_colorSet, ColorShade.Medium);
		
		selected = false;
	}
	
}
