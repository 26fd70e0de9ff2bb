/*
 * Servo calibration block in which a four-port option group and Min and Max numeric entries feed
 * one brain.calibrateServos call. A change to any of these controls re-runs UpdateValue, so the
 * block's shown value follows the port selection. The selected indices and both entry strings are
 * saved to JSON and restored by LoadSettings.
 */
using SimpleJSON;
using System.Collections.Generic;

public class CodeCalibrateServos : CodeComponent
{
	protected OptionGroup optionGroup;
	protected TextEntry minTextEntry;
	protected TextEntry maxTextEntry;

	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[4];
		datas[0].label = ServoPort.A.ToString();
		datas[0].value = ServoPort.A;
		datas[1].label = ServoPort.B.ToString();
		datas[1].value = ServoPort.B;
		datas[2].label = ServoPort.C.ToString();
		datas[2].value = ServoPort.C;
		datas[3].label = ServoPort.D.ToString();
		datas[3].value = ServoPort.D;

		optionGroup = settingsPopup.AddOptionGroup(datas, true);
		optionGroup.OnChangeCallback += HandleOptionGroupChange;

		minTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.Numeric, "1.0", "1.0", 140, "Min");
		maxTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.Numeric, "2.0", "2.0", 140, "Max");
		optionGroup.transform.localPosition = new UnityEngine.Vector2(0f, 20f);
		minTextEntry.transform.localPosition = new UnityEngine.Vector2(110f, -200f);
		maxTextEntry.transform.localPosition = new UnityEngine.Vector2(400f, -200f);
		minTextEntry.OnChangeCallback += HandleTextEntryChange;
		maxTextEntry.OnChangeCallback += HandleTextEntryChange;
		// Runs last because it writes into the controls created above; when loadedSettings is null
		// the controls keep the strings they were created with.
		LoadSettings();
	}

	private void HandleOptionGroupChange(OptionGroup changedGroup)
	{
		UpdateValue();
    }

	private void HandleTextEntryChange(TextEntry changedTextEntry)
	{
		UpdateValue();
    }

	public override void LoadSettings(){
		if(loadedSettings != null){
			// The indices come back from the JSON array that GetSaveSettings fills with index
			// strings.
			optionGroup.SelectIndices(loadedSettings["selection"].AsArray);
    		minTextEntry.textValue = (string)loadedSettings["min"];
    		maxTextEntry.textValue = (string)loadedSettings["max"];
		}
	}

	/// <summary>
	/// The shown value is the port selection only; Min and Max are not part of it.
	/// </summary>
	protected override void UpdateValue()
	{
		SetValue(optionGroup.DisplayValue(), false);
		base.UpdateValue();
	}

	protected override JSONClass GetSaveSettings(){
		List<int> selectedIndices = optionGroup.SelectedIndices();
		JSONArray selection = new JSONArray();
		foreach(int index in selectedIndices){
			selection.Add(index.ToString());
		}

		JSONClass savedSettings = new JSONClass();
		savedSettings["selection"] = selection;
		savedSettings["min"] = minTextEntry.textValue;
		savedSettings["max"] = maxTextEntry.textValue;
		return savedSettings;
	}

	protected override string GenerateComponentCode()
	{
		// The entry text is pasted raw with an f suffix, so Min 1.0 and Max 2 end the call with
		// "1.0f, 2f);".
		return CodeGenerator.Line("brain.calibrateServos(\"" + optionGroup.DisplayValue() + "\", " + minTextEntry.textValue + "f, " + maxTextEntry.textValue + "f);");
	}
}
