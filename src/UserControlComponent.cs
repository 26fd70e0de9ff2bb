/*
 * Base for on-screen controls that carry a user-entered name and a list of ControlData entries.
 * Both are round-tripped through JSON by GetSaveSettings and LoadSettings. A helper looks up an
 * active touch by its finger id.
 */
using UnityEngine;

public class UserControlComponent : ControlComponent{
	public string defaultName = "CONTROL";
	protected TextEntry nameTextEntry;
	
	protected int touchID;
	protected Touch touchWithID(int id){
		foreach(Touch touch in Input.touches){
			if(touch.fingerId == id){
				return touch;
			}
		}
		
		// When no current touch has that finger id, a default Touch is returned rather than
		// nothing.
		return new Touch();
	}
	
	protected override void CustomizeSettings(){
		nameTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.AlphaNumeric, "NAME", defaultName, 460, string.Empty);
		nameTextEntry.OnChangeCallback += HandleTextEntryChange;
		
		LoadSettings();
	}
	
	private void HandleTextEntryChange(TextEntry changedTextEntry){
		UpdateValue();
	}
	
	public override void LoadSettings(){
		if(loadedSettings != null){
			// Relies on nameTextEntry, which CustomizeSettings creates before calling this.
			nameTextEntry.textValue = (string)loadedSettings["name"];
			
			SimpleJSON.JSONArray data = loadedSettings["controlData"].AsArray;
			int count = data.Count;
			
			controlData = new ControlData[count];
			
			for(int i=0;i<count;i++){
				controlData[i].name = (string)data[i]["name"];
				controlData[i].index = data[i]["index"].AsInt;
				controlData[i].value = data[i]["value"].AsInt;
				// The type is not saved, so every restored entry starts as ControlTypes.NONE.
				controlData[i].type = ControlTypes.NONE;
			}
		}
	}
	
	protected override SimpleJSON.JSONClass GetSaveSettings(){
		SimpleJSON.JSONClass settings = new SimpleJSON.JSONClass();
		
		settings["name"] = nameTextEntry.textValue;
		
		int count = controlData.Length;
		SimpleJSON.JSONArray data = new SimpleJSON.JSONArray();
		
		for(int i=0;i<count;i++){
			SimpleJSON.JSONClass subData = new SimpleJSON.JSONClass();
			subData["name"] = controlData[i].name;
			// Index and value are stored as strings and read back with AsInt in LoadSettings.
			subData["index"] = controlData[i].index.ToString();
			subData["value"] = controlData[i].value.ToString();
			
			data[i] = subData;
		}
		
		settings["controlData"] = data;
		
		return settings;
	}
}
