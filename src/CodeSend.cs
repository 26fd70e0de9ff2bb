/*
 * Block that contributes no statement text. Its only output is registering the dropdown's channel,
 * 0 to 7, through CodeGenerator.AddAnalog during init code generation.
 */
using SimpleJSON;

public class CodeSend : CodeWithDropdown
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[8];
		for(int i = 0; i < datas.Length; i++){
			datas[i].label = i.ToString();
			datas[i].value = i;
		}
		dropdown = settingsPopup.AddDropdown(datas, 110);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		return string.Empty;
	}

	protected override void GenerateInitCode()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInitCode();
	}

}
