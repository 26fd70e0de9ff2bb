/*
 * Value block that produces a random(min, max) expression from two numeric text entries. The
 * entries' strings are shown on the block, saved to JSON under min and max, and restored by
 * LoadSettings.
 */
using SimpleJSON;

public class CodeRandomValue : CodeComponent
{
	protected TextEntry minTextEntry;
	protected TextEntry maxTextEntry;
	
	protected override void CustomizeSettings()
	{
		minTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.Numeric, "0", "0", 260, "Min");
		maxTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.Numeric, "1023", "1023", 260, "Max");
		minTextEntry.transform.localPosition = new UnityEngine.Vector2(200f, 0f);
		maxTextEntry.transform.localPosition = new UnityEngine.Vector2(200f, -100f);
		minTextEntry.OnChangeCallback += HandleTextEntryChange;
		maxTextEntry.OnChangeCallback += HandleTextEntryChange;
		// Called after both entries exist because it writes into them; with no saved settings they
		// keep the strings they were created with.
		LoadSettings();
	}
	
	private void HandleTextEntryChange(TextEntry changedTextEntry)
	{
		UpdateValue();
    }
	
	public override void LoadSettings(){
		if(loadedSettings != null){
    		minTextEntry.textValue = (string)loadedSettings["min"];
    		maxTextEntry.textValue = (string)loadedSettings["max"];
		}
	}
	
	protected override void UpdateValue()
	{
		// Shown as "min - max", for example "0 - 1023".
		string displayValue = minTextEntry.textValue + " - " + maxTextEntry.textValue;
		SetValue(displayValue);
		base.UpdateValue();
	}

	protected override string GenerateComponentCode()
	{
		// Min 0 and max 1023 give random(0, 1023).
		return "random(" + minTextEntry.textValue + ", " + maxTextEntry.textValue + ")";
	}
	
	protected override JSONClass GetSaveSettings(){
		JSONClass savedSettings = new JSONClass();
		savedSettings["min"] = minTextEntry.textValue;
		savedSettings["max"] = maxTextEntry.textValue;
		return savedSettings;
	}
}
