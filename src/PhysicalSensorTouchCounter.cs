/*
 * Counts presses of a touch sensor and shows the count under a user-chosen name. UpdateReading
 * adds one each time the reading rises above 512 from the released state. Changing the port or the
 * running state resets the count to zero. The name is edited in the settings popup, saved by
 * GetSaveSettings and restored by LoadSettings, and UpdateValue redraws both the name and the
 * count labels.
 */
using UnityEngine;

public class PhysicalSensorTouchCounter : PhysicalSensorComponent
{
	public string defaultName = "COUNTER";
	protected TextEntry nameTextEntry;
	
	private tk2dTextMesh sensor;
	private tk2dTextMesh nameLabel;
	private tk2dTextMesh value;
	private GameObject On;
	private GameObject Off;
	private int counterValue;
	
	public override void SetupForMap(ControlMap map){
		if(_setup){
			On = transform.FindChild("On").gameObject;
			Off = transform.FindChild("Off").gameObject;
			sensor = transform.FindChild("Sensor").GetComponent<tk2dTextMesh>();
			nameLabel = transform.FindChild("NameLabel").GetComponent<tk2dTextMesh>();
			value = transform.FindChild("Value").GetComponent<tk2dTextMesh>();
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
		
		// The count starts again from zero whenever the running state changes; a repeated setup
		// subscribes once, and OnDestroy lets go.
		BrainManager.Instance.OnRunningChange -= HandleRunningChange;
		BrainManager.Instance.OnRunningChange += HandleRunningChange;
	}
	
	void OnDestroy(){
		if(BrainManager.Instance != null){
			BrainManager.Instance.OnRunningChange -= HandleRunningChange;
		}
	}
	
	protected override void CustomizeSettings(){
		base.CustomizeSettings();
		
		nameTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.AlphaNumeric, "NAME", defaultName, 460, string.Empty);
		nameTextEntry.OnChangeCallback += HandleTextEntryChange;
		
		// Places the port dropdown below the name entry.
		dropdown.transform.localPosition = new Vector2(0, -100);
		
		LoadSettings();
	}
	
	protected override void HandleDropdownChange(Dropdown changedDropdown){
		// A newly chosen port starts counting from zero, and the reset happens before the base
		// handler runs.
		ResetCounter();
		
		base.HandleDropdownChange(changedDropdown);
	}
	
	private void HandleTextEntryChange(TextEntry changedTextEntry){
		UpdateValue();
	}
	
	protected override void UpdateValue ()
	{
		// Without a name entry, only the count label is redrawn.
		if(nameTextEntry != null){
			nameLabel.text = nameTextEntry.textValue;
		}
		
		value.text = counterValue.ToString();
	}
	
	public override void LoadSettings(){
		// The name is restored only once the entry exists; CustomizeSettings calls LoadSettings
		// again after creating it, so the name is not lost.
		if(loadedSettings != null && nameTextEntry != null){
			nameTextEntry.textValue = (string)loadedSettings["name"];
		}
		
		base.LoadSettings ();
	}
	
	void Update(){
		if(_enabled){
			UpdateReading(BrainManager.Instance.GetSensorValue((int)dropdown.selectedData.value));
		}
	}
	
	private void UpdateReading(float sensorValue){
		sensor.text = dropdown.selectedData.value.ToString();
		if(sensorValue > 512){
			// Counting inside the Off-to-On switch means a held press adds one in total, not one
			// per frame; the count rises again only after the reading drops to 512 or below.
			if(!On.activeSelf){
				On.SetActive(true);
				Off.SetActive(false);
				IncreaseCounter();
			}
		}else{
			if(!Off.activeSelf){
				On.SetActive(false);
				Off.SetActive(true);
			}
		}
	}
	
	private void HandleRunningChange(){
		ResetCounter();
	}
	
	public void IncreaseCounter(){
		counterValue ++;
		UpdateValue();
	}
	
	public void ResetCounter(){
		counterValue = 0;
		UpdateValue();
	}
	
	public override void GenerateInit ()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInit();
	}
	
	protected override SimpleJSON.JSONClass GetSaveSettings(){
		SimpleJSON.JSONClass settings = base.GetSaveSettings();
		
		// add new entries in settings for serialization
		settings["name"] = nameTextEntry.textValue;
		
		return settings;
	}
}
