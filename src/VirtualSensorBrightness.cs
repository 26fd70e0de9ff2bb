/*
 * Shows the device light sensor: when toggled and set up, Update stores BrainManager's brightness
 * in controlData[0], labels it, and greys a light sprite from 0.3 at no light up to 1.0 at
 * MaxSensorValue. The warning icon follows sensor availability every frame.
 */
using UnityEngine;

public class VirtualSensorBrightness : VirtualSensorComponent
{
	float lightVal;
	
	tk2dTextMesh amount;
	tk2dSlicedSprite lightSprite;
	
	protected override void CustomizeSettings()
	{
		base.CustomizeSettings();
		
		settingsPopup.warningIcon.gameObject.SetActive(!BrainManager.Instance.brightnessAvailable);

		if (!BrainManager.Instance.brightnessAvailable)
		{
			settingsPopup.descriptionTextMesh.text = settingsDescriptionDisabled;
		}
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			
			lightSprite = transform.FindChild("Light").GetComponent<tk2dSlicedSprite>();
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
	}
	
	protected override void UpdateValue()
	{
		controlData[0].name = nameTextEntry.textValue;
		
		base.UpdateValue();
	}
	
	void Update()
	{
		if (warningIcon != null) warningIcon.gameObject.SetActive(!BrainManager.Instance.brightnessAvailable);
		
		if (!_toggled) { return; }
		
		if (_enabled)
		{
			controlData[0].value = BrainManager.Instance.lightBrightness;
			
			UpdateReading( controlData[0].value );
		}
	}
	
	void UpdateReading(float sensorValue)
	{
		// lightVal is the reading as a whole percentage: a reading of half MaxSensorValue gives
		// 50, so the grey level is 0.3 + 0.7 × 0.5 = 0.65.
		lightVal = Mathf.Round(sensorValue / BrainManager.MaxSensorValue * 100);

		amount.text = Mathf.Round(sensorValue).ToString();
		
		float lightToSprite = (0.3f + (0.7f * (Mathf.Round(lightVal) / 100)));
		
		lightSprite.color = new Color(lightToSprite, lightToSprite, lightToSprite, 1);
	}
}
