/*
 * Turns a tk2d UI item into a momentary button that drives one control value. In interactive mode,
 * a press tweens the scale up to 1.1 and sets controlData[0].value to BrainManager.MaxSensorValue,
 * and a release tweens the scale back and sets the value to 0. A five-entry dropdown (Blank, Up,
 * Down, Left, Right) in the settings popup picks whether the arrow icon shows and how it is
 * turned. Loaded settings reselect that entry by its saved text. GetSaveSettings writes the name,
 * the option and every control entry to JSON.
 */
using UnityEngine;
using Holoville.HOTween;

public class UserControlButton : UserControlComponent
{
	public Transform icon;
	protected Dropdown dropdown;
	
	/// <summary>
	/// Press and release handlers are hooked and the control marked enabled only when _setup is
	/// set; base.SetupForMap runs in either case.
	/// </summary>
	public override void SetupForMap (ControlMap map)
	{
		if(_setup){
			transform.GetComponent<tk2dUIItem>().OnDownUIItem += HandleDown;
			transform.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleUp;
		
			_enabled = true;
		}

		base.SetupForMap (map);
	}

	/// <summary>
	/// The dropdown field is assigned only here, so LoadSettings, HandleDropdownChange and
	/// GetSaveSettings rely on this having run first.
	/// </summary>
	protected override void CustomizeSettings ()
	{
		OptionData[] data = new OptionData[5];
		data[0].label = "Blank";
		data[0].value = ButtonOptions.Blank;
		data[1].label = "Up";
		data[1].value = ButtonOptions.Up;
		data[2].label = "Down";
		data[2].value = ButtonOptions.Down;
		data[3].label = "Left";
		data[3].value = ButtonOptions.Left;
		data[4].label = "Right";
		data[4].value = ButtonOptions.Right;
		
		dropdown = settingsPopup.AddDropdown(data, 460);
		dropdown.transform.localPosition = new Vector2(0,-100);
		dropdown.OnChangeCallback += HandleDropdownChange;
		
		// Applies the dropdown's initial selection, so the icon matches it before any change event
		// arrives.
		SetButtonType((ButtonOptions)(int)dropdown.selectedData.value);
		
		base.CustomizeSettings ();
	}
	
	public override void LoadSettings(){
		if(loadedSettings != null){
			// The "option" string is the text GetSaveSettings wrote from the selected value's
			// ToString, so a save and a later load go through the same text.
			dropdown.SelectItemWithValue((string)loadedSettings["option"]);
		}
		
		base.LoadSettings();
	}
	
	/// <summary>
	/// Renames the control from the name entry before refreshing the icon for the new choice.
	/// </summary>
	private void HandleDropdownChange(Dropdown changedDropdown){
		UpdateValue();
		
		SetButtonType((ButtonOptions)(int)dropdown.selectedData.value);
	}
	
	private void SetButtonType(ButtonOptions option){
		// Blank hides the icon and leaves its rotation as it was; the other options turn it about
		// Z: Up 0, Left 90, Down 180, Right 270 degrees.
		icon.gameObject.SetActive(option != ButtonOptions.Blank);
		switch(option){
		case ButtonOptions.Up:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,0));
			break;
		case ButtonOptions.Down:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,180));
			break;
		case ButtonOptions.Left:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,90));
			break;
		case ButtonOptions.Right:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,270));
			break;
		}
	}
	
	protected override void UpdateValue(){
		// Only the single entry is named, straight from the name field with no suffix.
		controlData[0].name = nameTextEntry.textValue;
		
		base.UpdateValue();
	}
	
	private void HandleDown(tk2dUIItem clickedItem){
		// Presses count only in interactive mode; in other modes the value and the scale stay as
		// they are.
		if(_mode == ControlsMode.Interactive){
			HOTween.To(transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localScale", new Vector3(1.1f,1.1f,1)));
			controlData[0].value = BrainManager.MaxSensorValue;
		}
	}
	
	private void HandleUp(tk2dUIItem clickedItem){
		if(_mode == ControlsMode.Interactive){
			HOTween.To(transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localScale", new Vector3(1.0f,1.0f,1)));
			controlData[0].value = 0;
		}
	}
	
	protected override SimpleJSON.JSONClass GetSaveSettings(){
		SimpleJSON.JSONClass settings = new SimpleJSON.JSONClass();
		
		settings["name"] = nameTextEntry.textValue;
		settings["option"] = dropdown.selectedData.value.ToString();
		
		// Every controlData entry is stored with its name, index and value as strings, at the same
		// array position it holds.
		int count = controlData.Length;
		SimpleJSON.JSONArray data = new SimpleJSON.JSONArray();
		
		for(int i=0;i<count;i++){
			SimpleJSON.JSONClass subData = new SimpleJSON.JSONClass();
			subData["name"] = controlData[i].name;
			subData["index"] = controlData[i].index.ToString();
			subData["value"] = controlData[i].value.ToString();
			
			data[i] = subData;
		}
		
		settings["controlData"] = data;
		
		return settings;
	}
}
