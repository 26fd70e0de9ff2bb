/*
 * Sensor widget whose popup offers a dropdown of ports 0 to 7. The selected label becomes the
 * component's value, so a new selection raises OnChange, and the selected port is saved as
 * settings "value".
 */
using UnityEngine;
using SimpleJSON;

public class PhysicalSensorComponent : ControlComponent 
{
	protected Dropdown dropdown;

	public string settingsDescriptionNoOptions = "Settings Description No Options";

	protected override void CustomizeSettings()
	{
		// The loop writes fields straight into array elements, giving labels "0" to "7" with
		// matching values.
		OptionData[] options = new OptionData[8];
		for(int i=0, l=options.Length; i<l; i++)
		{
			options[i].label = i.ToString();
			options[i].value = i;
		}

		dropdown = settingsPopup.AddDropdown(options, 110);
		dropdown.OnChangeCallback += HandleDropdownChange;

		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions : settingsDescription;

		// Applies any saved port as soon as the dropdown exists.
		LoadSettings();
	}

	public override void RefreshSettings()
	{
		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions : settingsDescription;

		base.RefreshSettings();
	}

	public override void LoadSettings()
	{
		if(loadedSettings != null)
		{
			dropdown.SelectItemWithValue(loadedSettings["value"]);
		}
	}

	protected virtual void HandleDropdownChange(Dropdown changedDropdown)
	{
		UpdateValue();
	}

	protected override void UpdateValue()
	{
		SetValue(dropdown.selectedData.label);

		base.UpdateValue();
	}

	/// <summary>
	/// The value is stored as a string; LoadSettings passes the same node to SelectItemWithValue
	/// when the map is reloaded.
	/// </summary>
	protected override JSONClass GetSaveSettings()
	{
		JSONClass settings = new JSONClass();

		settings["value"] = dropdown.selectedData.value.ToString();

		return settings;
	}
}
