/*
 * A toggle button with a label and a dot that is visible only while selected. A click flips the
 * state and reports it through OnChangeCallback. Setup colors the dot and widens the collider to
 * cover the label.
 */
using UnityEngine;

public class OptionButton : tk2dUIItem {
	
	public delegate void ChangeCallback(OptionButton optionButton);
	public ChangeCallback OnChangeCallback { get; set; }
	
	public GameObject dot;
	
	public tk2dTextMesh label;
	
	OptionData _data;
	
	ColorSet _colorSet;
	
	bool _selected = false;
	
	public bool selected {
		get {
			return _selected;
		}
		set {
			if (_selected != value) {
				_selected = value;
			}
			// The appearance is refreshed even when the value does not change, so any assignment
			// brings the dot's active state back in line with the flag.
			AdjustAppearance();
		}
	}
	
	public OptionData data {
		get {
			return _data;
		}
	}
	
	public void Setup(OptionData optionData, ColorSet colorSet) {
		
		_data = optionData;
		_colorSet = colorSet;

		// Finds the dot, or its fallback, before it is coloured.
		AdjustAppearance();
		dot.GetComponent<tk2dBaseSprite>().color = Colors.GetColor(_colorSet, ColorShade.Medium);
		
		label.text = _data.label;
		float labelWidth = label.GetEstimatedMeshBoundsForString(_data.label).size.x;
		BoxCollider myCollider = transform.GetComponent<BoxCollider>();
		// The collider is 125 plus the label width wide, and its center is shifted left by 50. For
		// example, a label 100 wide gives a size of 225 and a center of 62.5.
		myCollider.size = new Vector3(125f + labelWidth, myCollider.size.y, myCollider.size.z);
		myCollider.center = new Vector3(((125f + labelWidth) / 2f) - 50f, myCollider.center.y, myCollider.center.z);
		
		// The handler is added on every Setup call, so running Setup twice would toggle the button
		// twice per click.
		OnClickUIItem += HandleOnClick;
		
		AdjustAppearance();
	}
	
	void HandleOnClick(tk2dUIItem item) {
		selected = !_selected;
		
		if (OnChangeCallback != null) {
			OnChangeCallback(this);
		}
	}
	
	void AdjustAppearance() {
		if (dot == null) {
			dot = transform.Find("Accessory/Icon").gameObject;
		}
		dot.SetActive(_selected);
	}
	
}
