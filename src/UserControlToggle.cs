/*
 * A two-state switch: each click in Interactive mode flips controlData[0] between 0 and
 * MaxSensorValue and shows the matching On or Off child, while clicks in other modes are ignored.
 */
using UnityEngine;

public class UserControlToggle : UserControlComponent
{
	private GameObject On;
	private GameObject Off;
	
	private bool toggled;
	
	public UserControlToggle()
	{
		
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			On = transform.FindChild("On").gameObject;
			Off = transform.FindChild("Off").gameObject;
			
			transform.GetComponent<tk2dUIItem>().OnClickUIItem += HandleClick;
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
	}
	
	public override void LoadSettings()
	{
		base.LoadSettings();
		
		// Any positive loaded value counts as on, and On and Off are set so exactly one of them
		// shows.
		toggled = controlData[0].value > 0;
		On.SetActive(toggled);
		Off.SetActive(!toggled);
	}
	
	protected override void UpdateValue()
	{
		controlData[0].name = nameTextEntry.textValue;
		
		base.UpdateValue();
	}
	
	void HandleClick(tk2dUIItem clickedItem)
	{
		if (_mode == ControlsMode.Interactive)
		{
			if (toggled)
			{
				controlData[0].value = 0;
				toggled = false;
				On.SetActive(false);
				Off.SetActive(true);
			}
			
			else
			{
				controlData[0].value = BrainManager.MaxSensorValue;
				toggled = true;
				On.SetActive(true);
				Off.SetActive(false);
			}
		}
	}
}
