/*
 * Shows the device compass heading: when toggled and set up, Update truncates BrainManager's
 * heading to an int in controlData[0], shows it with a degree sign and turns a dial by that many
 * degrees about z. The warning icon follows compass availability every frame.
 */
using UnityEngine;

public class VirtualSensorCompass : VirtualSensorComponent
{
	tk2dTextMesh amount;
	
	Transform dial;
	
	protected override void CustomizeSettings()
	{
		base.CustomizeSettings();
		
		settingsPopup.warningIcon.gameObject.SetActive(!BrainManager.Instance.compassAvailable);
		
		if (!BrainManager.Instance.compassAvailable)
		{
			settingsPopup.descriptionTextMesh.text = settingsDescriptionDisabled;
		}
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			
			dial = transform.FindChild("Dial");
			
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
		if (warningIcon != null) warningIcon.gameObject.SetActive(!BrainManager.Instance.compassAvailable);
		
		if (!_toggled) { return; }
		
		if (_enabled)
		{
			controlData[0].value = (int)BrainManager.Instance.compassHeading;
			
			UpdateReading( controlData[0].value );
		}
	}
	
	void UpdateReading(float sensorValue)
	{
		amount.text = Mathf.Round(sensorValue).ToString() + "°";
		// A positive z angle turns the dial counter-clockwise as the heading grows.
		dial.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (sensorValue)));
	}
}
