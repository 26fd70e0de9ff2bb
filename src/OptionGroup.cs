/*
 * Lays out a grid of option buttons from data and keeps a list of the selected ones. The group
 * works either as single-choice radio buttons or as multi-select checkboxes. Each button's toggle
 * reaches HandleOptionChange, which clears the other selections when only one is allowed.
 * Deselecting the last selected button reselects the first one. The selection can be read as
 * labels or indices and restored from a JSON array of indices.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class OptionGroup : MonoBehaviour {
	
	public delegate void ChangeCallback(OptionGroup optionGroup);
	public ChangeCallback OnChangeCallback { get; set; }
	
	public OptionButton optionButtonPrefab;
	
	ColorSet _colorSet;
	
	bool _allowMultiple;
	
	OptionButton[] optionButtons;
	
	/// <summary>
	/// Buttons are kept in the order they were selected, and SelectedIndices returns them in that
	/// order.
	/// </summary>
	List<OptionButton> selectedOptionButtons;
	
	public OptionData firstSelectedData {
		get {
			if (selectedOptionButtons[0] != null) {
				return selectedOptionButtons[0].data;
			}
			else {
				return new OptionData();
			}
		}
	}
	
	public void Setup(OptionData[] data, ColorSet colorSet, bool allowMultiple) {
		selectedOptionButtons = new List<OptionButton>();
		
		_colorSet = colorSet;
		_allowMultiple = allowMultiple;
		
		int optionCount = data.Length;
		
		int row = 0;
		int col = 0;
		optionButtons = new OptionButton[optionCount];
		for (int i = 0; i < optionCount; i++) {
			OptionButton optionButton = Instantiate(optionButtonPrefab) as OptionButton;

			optionButton.transform.parent = transform;

			// Five options use a tighter 200-unit column spacing starting at 60. Any other count
			// uses 220-unit spacing starting at 160.
			int optionX = optionCount == 5 ? 60 + col * 200 : 160 + col * 220;

			int optionY = -(130 + row * 100);
			optionButton.transform.localPosition = new Vector2(optionX, optionY);
			
			optionButton.Setup(data[i], _colorSet);
			optionButton.selected = false;

			// Register for button change event
			optionButton.OnChangeCallback += HandleOptionChange;
			
			optionButtons[i] = optionButton;
			col++;
			// Two options stack in a single column. Otherwise row 0 holds two buttons and every
			// later button goes on row 1 without wrapping; for example, five options put two on
			// row 0 and three on row 1.
			if (optionCount == 2 && col > 0) {
				col = 0;
				row += 1;
			}
			else if (col > 1 && row == 0) {
				col = 0;
				row += 1;
			}
		}
		
		// The first option starts selected, so data must hold at least one entry.
		SelectOptionButton(optionButtons[0]);

	}

	void SelectOptionButton(OptionButton optionButton) {
		optionButton.selected = true;
		if (!selectedOptionButtons.Contains(optionButton)) {
			selectedOptionButtons.Add(optionButton);
		}
	}

	void DeselectOptionButton(OptionButton optionButton) {
		optionButton.selected = false;
		if (selectedOptionButtons.Contains(optionButton)) {
			selectedOptionButtons.Remove(optionButton);
		}
		// Deselecting the only selected button reselects the first one, so a click cannot leave
		// the group empty.
		if (selectedOptionButtons.Count == 0) {
			SelectOptionButton(optionButtons[0]);
		}
	}
	
	void ClearSelection() {
		foreach (OptionButton optionButton in selectedOptionButtons) {
			optionButton.selected = false;
		}
		selectedOptionButtons.Clear();
	}

	void HandleOptionChange(OptionButton changedOptionButton) {
		if (changedOptionButton.selected) {
			if (!_allowMultiple) {
				// In single-choice mode this also clears the clicked button's own flag, which
				// SelectOptionButton then sets again.
				ClearSelection();
			}
			SelectOptionButton(changedOptionButton);
		}
		else {
			DeselectOptionButton(changedOptionButton);
		}

		if (OnChangeCallback != null) {
			OnChangeCallback(this);
		}
	}

	public string DisplayValue() {
		string value = string.Empty;
		for (int i = 0, count = optionButtons.Length; i < count; i++) {
			OptionButton optionButton = optionButtons[i];
			if (optionButton.selected) {
				// Labels are joined with no separator, in button order rather than selection
				// order.
				value += optionButton.data.label;
			}
		}
		return value;
	}

	public List<int> SelectedIndices() {
		List<int> indices = new List<int>();

		foreach (OptionButton optionButton in selectedOptionButtons) {
			indices.Add(System.Array.IndexOf(optionButtons, optionButton));
		}
		return indices;
	}

	public void SelectIndices(JSONArray indices) {
		ClearSelection();

		for (int count = indices.Count, j = 0; j < count; j++) {
			int index = indices[j].AsInt;
			// An empty array leaves nothing selected, because the fallback to the first button
			// only runs on deselection.
			SelectOptionButton(optionButtons[index]);
		}
	}
	
}
