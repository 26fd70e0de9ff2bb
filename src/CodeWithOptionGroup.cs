/*
 * Shows the option group's display text as the value, untruncated, and saves the selected indices
 * as an array under "selection". Subclasses must assign optionGroup before base CustomizeSettings
 * hooks changes and loads settings.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CodeWithOptionGroup : CodeComponent
{
	protected OptionGroup optionGroup;

	protected override void CustomizeSettings()
	{
		// Hook to handle option group changes
		optionGroup.OnChangeCallback += HandleOptionGroupChange;

		// Load up any persisted settings
		LoadSettings();
	}

	private void HandleOptionGroupChange(OptionGroup changedGroup)
	{
		UpdateValue();
	}

	public override void LoadSettings()
	{
		if(loadedSettings != null)
		{
			optionGroup.SelectIndices(loadedSettings["selection"].AsArray);
		}
	}

	protected override void UpdateValue()
	{
		SetValue(optionGroup.DisplayValue(), false);
		base.UpdateValue();
	}

	protected override JSONClass GetSaveSettings()
	{
		List<int> indices = optionGroup.SelectedIndices();
		JSONArray array = new JSONArray();
		foreach(int index in indices)
		{
			// Indices are stored as strings, so selecting options 0 and 2 saves ["0","2"].
			array.Add(index.ToString());
		}

		JSONClass jsonObj = new JSONClass();
		jsonObj["selection"] = array;
		return jsonObj;
	}
}
