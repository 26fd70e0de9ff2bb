/*
 * Shows a dropdown's selected label as the component's value and saves the selected item's value
 * under "value". Subclasses must assign dropdown before calling base CustomizeSettings, which
 * hooks change events and loads saved settings; an empty option list swaps in the no-options
 * description.
 */
using UnityEngine;
using SimpleJSON;

public class CodeWithDropdown : CodeComponent
{
	protected Dropdown dropdown;
	public string settingsDescriptionNoOptions = "Settings Description No Options";

	protected override void CustomizeSettings()
	{
		// Hook to handle changes
		dropdown.OnChangeCallback += HandleDropdownChange;

		// Settings description
		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions
																		   : settingsDescription;
		
		LoadSettings();
	}
	
	public override void RefreshSettings()
	{
		// Settings description
		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions
																		   : settingsDescription;

		base.RefreshSettings();
	}

	public override void LoadSettings()
	{
		// Point to the user's last selection
		if(loadedSettings != null && loadedSettings["value"] != null)
		{
			// Select clears loadedSettings right after its refresh, so the saved choice is applied
			// once and later refreshes keep the current selection.
			dropdown.SelectItemWithValue(loadedSettings["value"]);
		}
	}

	private void HandleDropdownChange(Dropdown changedDropdown)
	{
		UpdateValue();
	}

	protected override void UpdateValue()
	{
		// Only a label that differs from the last one sets the flag that lets base UpdateValue
		// fire OnChange.
		SetValue(dropdown.selectedData.label);
		base.UpdateValue();
	}

	protected override JSONClass GetSaveSettings()
	{
		JSONClass jsonObj = new JSONClass();
		jsonObj["value"] = dropdown.selectedData.value.ToString();
		return jsonObj;
	}
}
