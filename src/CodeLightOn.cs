/*
 * Statement block that emits brain.lightOn(n); for the dropdown's light number, 0 to 5.
 */
using SimpleJSON;

public class CodeLightOn : CodeWithDropdown
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[6];
		for(int i = 0; i < datas.Length; i++){
			datas[i].label = i.ToString();
			datas[i].value = i;
		}
		dropdown = settingsPopup.AddDropdown(datas, 110);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.lightOn(" + dropdown.selectedData.value + ");");
	}

	protected override void GenerateInitCode()
	{
		// Registers the selected light with CodeGenerator before the base init code runs.
		CodeGenerator.AddLight((int)dropdown.selectedData.value);
		base.GenerateInitCode();
	}
}
