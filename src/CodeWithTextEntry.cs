/*
 * Shows the text entry's string as the component's value, truncated to fit, and saves and restores
 * it under "value". Subclasses must assign textEntry before base CustomizeSettings hooks changes
 * and loads settings.
 */
using UnityEngine;
using SimpleJSON;

public class CodeWithTextEntry : CodeComponent
{
	protected TextEntry textEntry;

	protected override void CustomizeSettings()
	{
		// Hook to handle changes
		textEntry.OnChangeCallback += HandleTextEntryChange;
		
		LoadSettings();
	}

	private void HandleTextEntryChange(TextEntry changedTextEntry)
	{
		UpdateValue();
	}

	public override void LoadSettings()
	{
		if(loadedSettings != null)
		{
			textEntry.textValue = loadedSettings["value"];
		}
	}
	
	protected override void UpdateValue()
	{
		SetValue(textEntry.textValue);
		base.UpdateValue();
	}

	/// <summary>
	/// Returns the full text, not the truncated display.
	/// </summary>
	public string GetValue()
	{
		return textEntry.textValue;
	}

	protected override JSONClass GetSaveSettings()
	{
		JSONClass jsonObj = new JSONClass();
		jsonObj["value"] = textEntry.textValue;
		return jsonObj;
	}
}
