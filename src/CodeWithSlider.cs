/*
 * Shows the slider's integer value as the component's value and saves its raw percent under
 * "value", restoring it on load. Subclasses must assign slider before base CustomizeSettings.
 */
using UnityEngine;
using SimpleJSON;

public class CodeWithSlider : CodeComponent
{
	protected Slider slider;
	
	protected override void CustomizeSettings()
	{
		// Hook to handle changes
		slider.OnChangeCallback += HandleSliderChange;
		
		LoadSettings();
	}

	private void HandleSliderChange (Slider changedSlider)
	{
		UpdateValue();
	}

	public override void LoadSettings()
	{
		if(loadedSettings != null)
		{
			slider.percent = loadedSettings["value"].AsFloat;
		}
	}

	protected override void UpdateValue()
	{
		SetValue(slider.IntValue().ToString());
		base.UpdateValue();
	}

	protected override JSONClass GetSaveSettings()
	{
		JSONClass jsonObj = new JSONClass();
		// Saves percent rather than the shown integer.
		jsonObj["value"] = slider.percent.ToString();
		return jsonObj;
	}
}
