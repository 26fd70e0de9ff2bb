/*
 * Emits brain.selectContinuousServos("…");, quoting the option group's display value for servo
 * ports A to D.
 */
using SimpleJSON;

public class CodeSelectServosContinuous : CodeWithOptionGroup
{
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
		
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		// Only the port selection feeds the generated call; no connection inputs are read.
		return CodeGenerator.Line("brain.selectContinuousServos(\"" + optionGroup.DisplayValue() + "\");");
	}
}
