/*
 * Value block that emits brain.sensorValue(n) for one of eight channels. During init it registers
 * that channel through CodeGenerator.AddAnalog.
 */
using SimpleJSON;

public class CodeSensorValue : CodeWithDropdown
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
		// No semicolon or line wrapper, because this text is used inside other expressions.
		return "brain.sensorValue(" + dropdown.selectedData.value + ")";
	}

	protected override void GenerateInitCode()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInitCode();
	}
}
