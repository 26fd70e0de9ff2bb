/*
 * A settings popup that shows a title and a description, points left or right, and builds
 * dropdowns, option groups, sliders and text entries under the Widgets transform. Its scale is
 * kept as the inverse of the map's scale, so it keeps the same size whatever the map's scale is.
 * Setup must run before any Add method, because it sets the color set and creates the tracking
 * lists. Dropdowns and text entries are tracked so that Hide can close their lists and remove
 * focus before deactivating.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsPopup : MonoBehaviour {
	public tk2dSprite warningIcon;
	
	public tk2dSprite pointer;
	
	public tk2dSlicedSprite background;
	
	public tk2dUIItem closeButton;
	
	public tk2dTextMesh titleTextMesh;
	
	public tk2dTextMesh descriptionTextMesh;
	
	public Transform Widgets;

	public OptionGroup optionGroupPrefab;
	
	public Slider sliderPrefab;
	
	public TextEntry textEntryPrefab;
	
	public Dropdown dropDownPrefab;
	
	ColorSet _colorSet;
	
	
	Transform parentMap;
	
	List<Dropdown> dropdowns;

	List<TextEntry> textEntries;

	void OnEnabled() {
		AdjustScale();
	}

	void Update() {
		AdjustScale();
	}

	private void AdjustScale() {
		if (parentMap != null) {
			Vector3 parentScale = parentMap.localScale;
			// The inverse scale cancels the map's scale: a map at 2× gives 0.5 here, and a map
			// axis of zero would give infinity.
			transform.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);

		}
	}

	public void Setup(string title, string description, ColorSet colorSet, Transform map, string direction = "left") {
		
		titleTextMesh.text = title;
		descriptionTextMesh.text = description;

		_colorSet = colorSet;

		parentMap = map;

		dropdowns = new List<Dropdown>();

		textEntries = new List<TextEntry>();
		
		// Any direction other than "left" is laid out as right-pointing.
		if (direction == "left") {
			pointer.scale = new Vector3(-1f, 1f, 1f);
			background.transform.localPosition = new Vector3(-619, 110f, 0.1f);
			}
		else {
			pointer.scale = new Vector3(1f, 1f, 1f);
			background.transform.localPosition = new Vector3(19f, 110f, 0.1f);
		}
		AdjustScale();
	}
	
	public void Show() {
		gameObject.SetActive(true);
		AdjustScale();
	}

	public void Hide() {
		foreach (Dropdown dropdown in dropdowns) {
			dropdown.CloseList();
		}
		
		foreach (TextEntry textEntry in textEntries) {
			textEntry.RemoveFocus();
		}
		
		gameObject.SetActive(false);

		AdjustScale();
	}
	
	public Dropdown AddDropdown(OptionData[] data, int width) {
		// Scale is reset to one while the widget is built and parented, and AdjustScale then
		// brings back the inverse scale.
		transform.localScale = Vector3.one;
		Dropdown myDropdown = Instantiate(dropDownPrefab) as Dropdown;
		
		myDropdown.transform.parent = Widgets;
		myDropdown.transform.localPosition = Vector2.zero;
		
		myDropdown.Setup(data, width, _colorSet);
	
		// Only dropdowns and text entries are tracked; Hide does not touch option groups or
		// sliders.
		dropdowns.Add(myDropdown);
		

		AdjustScale();
		return myDropdown;
	}
	
	public OptionGroup AddOptionGroup(OptionData[] data, bool allowMultiple = false) {
		transform.localScale = Vector3.one;
		OptionGroup myOptionGroup = Instantiate(optionGroupPrefab) as OptionGroup;
		
		myOptionGroup.transform.parent = Widgets;
		myOptionGroup.transform.localPosition = Vector2.zero;
		
		myOptionGroup.Setup(data, _colorSet, allowMultiple);
		AdjustScale();
		return myOptionGroup;
	}
	
	public Slider AddSlider(Slider.ValueType valueType) {
		transform.localScale = Vector3.one;
		Slider mySlider = Instantiate(sliderPrefab) as Slider;
		
		mySlider.transform.parent = Widgets;
		mySlider.transform.localPosition = Vector2.zero;
		
		mySlider.Setup(valueType, _colorSet);
		AdjustScale();
		return mySlider;	
	}
	
	public TextEntry AddTextEntry(TextEntry.CharacterSet characterSet, string emptyText, string defaultText, int width = 460, string labelText = "") {
		transform.localScale = Vector3.one;
		TextEntry myTextEntry = Instantiate(textEntryPrefab) as TextEntry;
		myTextEntry.transform.parent = Widgets;
		myTextEntry.transform.localPosition = Vector2.zero;
		myTextEntry.Setup(characterSet, emptyText, defaultText, width, labelText);
		
		textEntries.Add(myTextEntry);
		AdjustScale();
		return myTextEntry;
	}
	
}
