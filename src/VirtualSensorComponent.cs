/*
 * Base for virtual sensors that adds a name entry and an activation-mode dropdown to the settings
 * popup, saves and loads both together with the control channels as JSON, and drives a toggle
 * button. The mode decides _toggled, which subclasses check each frame before reading their
 * sensor: AlwaysOn keeps it true with the button invisible, Toggle flips it on each press, and
 * PressAndHold holds it true only while pressed. A change to either control calls UpdateValue, and
 * a dropdown change also reapplies the mode through SetToggleType.
 */
using UnityEngine;
using SimpleJSON;

public class VirtualSensorComponent : ControlComponent
{
	public string defaultName = "VIRTUAL";
	public tk2dSprite warningIcon;
	
	protected Dropdown dropdown;
	protected TextEntry nameTextEntry;
	
	/// <summary>
	/// True while the sensor should read; set by SetToggleType and the button handlers.
	/// </summary>
	protected bool _toggled;
	
	private tk2dUIItem toggleBtn;
	private GameObject toggleOn;
	private GameObject toggleOff;
	
	protected override void CustomizeSettings()
	{
		nameTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.AlphaNumeric, "NAME", defaultName, 460, string.Empty);
		nameTextEntry.OnChangeCallback += HandleTextEntryChange;
		
		OptionData[] options = new OptionData[3];
		options[0].label = "Always On";
		options[0].value = VirtualSensorActivateMode.AlwaysOn;
		options[1].label = "Allow Toggle";
		options[1].value = VirtualSensorActivateMode.Toggle;
		options[2].label = "Press And Hold";
		options[2].value = VirtualSensorActivateMode.PressAndHold;
		
		dropdown = settingsPopup.AddDropdown(options, 460);
		dropdown.transform.localPosition = new Vector2(0.0f, -100.0f);
		dropdown.OnChangeCallback += HandleDropdownChange;
		
		// LoadSettings writes into the name entry and the dropdown, so it must run after both
		// exist.
		LoadSettings();
	}
	
	void HandleDropdownChange(Dropdown changedDropdown)
	{
		UpdateValue();
		// UpdateValue runs first; the dropdown's stored value is converted through int to the mode
		// enum.
		SetToggleType((VirtualSensorActivateMode)(int)dropdown.selectedData.value);
	}
	
	void HandleTextEntryChange(TextEntry changedTextEntry)
	{
		UpdateValue();
	}
	
	public override void LoadSettings()
	{
		// With no loaded settings nothing changes and controlData keeps its current entries.
		if (loadedSettings != null)
		{
			nameTextEntry.textValue = loadedSettings["name"];
			dropdown.SelectItemWithValue(loadedSettings["activateMode"]);
			
			JSONArray array = loadedSettings["controlData"].AsArray;
			
			int count = array.Count;
			
			// controlData is replaced with exactly as many entries as the saved array holds, each
			// typed NONE, so a subclass that names three channels relies on the save holding
			// three.
			controlData = new ControlData[count];
			
			for (int i = 0; i < count; i++)
			{
				controlData[i].name = array[i]["name"];
				controlData[i].index = array[i]["index"].AsInt;
				controlData[i].value = array[i]["value"].AsInt;
				controlData[i].type = ControlTypes.NONE;
			}
		}
	}
	
	protected override void UpdateValue()
	{
		SetValue(dropdown.selectedData.label, true);
		
		base.UpdateValue();
	}
	
	protected override JSONClass GetSaveSettings()
	{
		JSONClass settings = new JSONClass();
		
		settings["name"] = nameTextEntry.textValue;
		// The mode is saved as the string form of the dropdown value, which LoadSettings hands
		// back to SelectItemWithValue.
		settings["activateMode"] = dropdown.selectedData.value.ToString();
		
		int count = controlData.Length;
		JSONArray array = new JSONArray();
		
		for (int i = 0; i < count; i++)
		{
			JSONClass data = new JSONClass();
			
			data["name"] = controlData[i].name;
			// Index and value are saved as strings and read back with AsInt.
			data["index"] = controlData[i].index.ToString();
			data["value"] = controlData[i].value.ToString();
			
			array[i] = data;
		}
		
		settings["controlData"] = array;
		
		return settings;
	}
	
	VirtualSensorActivateMode lastMode;
	void SetToggleType(VirtualSensorActivateMode mode, bool forceToggle = false)
	{
		// Repeating the same mode is skipped unless forced. lastMode starts at the enum's default
		// value, so SetupForMap forces its first AlwaysOn call in case that default already
		// matches.
		if (mode == lastMode && !forceToggle)
		{
			return;
		}

		lastMode = mode;

		print(mode.ToString());
		switch( mode )
		{
			// On is active but both renderers are off, so the button is invisible while the sensor
			// stays on.
			case VirtualSensorActivateMode.AlwaysOn:
				_toggled = true;
				
				toggleOff.renderer.enabled = false;
				toggleOn.renderer.enabled = false;
				
				toggleOff.SetActive(false);
				toggleOn.SetActive(true);
				break;
			
			// Toggle and PressAndHold start alike: sensor off, button visible and showing Off.
			case VirtualSensorActivateMode.Toggle:
				_toggled = false;
				
				toggleOff.renderer.enabled = true;
				toggleOn.renderer.enabled = true;
				
				toggleOff.SetActive(true);
				toggleOn.SetActive(false);
				break;
			
			case VirtualSensorActivateMode.PressAndHold:
				_toggled = false;
				
				toggleOff.renderer.enabled = true;
				toggleOn.renderer.enabled = true;
				
				toggleOff.SetActive(true);
				toggleOn.SetActive(false);
				break;
		}
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			toggleBtn = transform.FindChild("Toggle").GetComponent<tk2dUIItem>();
			
			toggleOff = toggleBtn.transform.FindChild("Off").gameObject;
			toggleOn = toggleBtn.transform.FindChild("On").gameObject;
			
			toggleBtn.OnDownUIItem += HandleOnDown;
			toggleBtn.OnReleaseUIItem += HandleOnUp;
			
			// Starting mode before any settings load; the forced flag bypasses the same-mode
			// check.
			SetToggleType(VirtualSensorActivateMode.AlwaysOn, true);
		}
		
		base.SetupForMap(map);
	}
	
	void HandleOnDown(tk2dUIItem clickedItem)
	{
		// Press handling reads the dropdown's current value, not lastMode: PressAndHold turns on
		// until release, Toggle flips the state, and AlwaysOn ignores presses.
		if ((int)dropdown.selectedData.value == (int)VirtualSensorActivateMode.PressAndHold)
		{
			toggleOff.SetActive(false);
			toggleOn.SetActive(true);
			_toggled = true;
		}
		
		else if ((int)dropdown.selectedData.value == (int)VirtualSensorActivateMode.Toggle)
		{
			if (_toggled)
			{
				toggleOff.SetActive(true);
				toggleOn.SetActive(false);
				_toggled = false;
			}
			
			else
			{
				toggleOff.SetActive(false);
				toggleOn.SetActive(true);
				_toggled = true;
			}
		}
	}
	
	void HandleOnUp(tk2dUIItem clickedItem)
	{
		// Only PressAndHold reacts to release, turning the sensor back off.
		if ((int)dropdown.selectedData.value == (int)VirtualSensorActivateMode.PressAndHold)
		{
			toggleOff.SetActive(true);
			toggleOn.SetActive(false);
			_toggled = false;
		}
	}
}
