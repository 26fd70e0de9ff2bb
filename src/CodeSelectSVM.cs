/*
 * Emits brain.selectSVM("…");, using the quoted display value of a four-option port group built
 * from MotorPort A to D.
 */
using SimpleJSON;

public class CodeSelectSVM : CodeWithOptionGroup
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[4];
		datas[0].label = MotorPort.A.ToString();
		datas[0].value = MotorPort.A;
		datas[1].label = MotorPort.B.ToString();
		datas[1].value = MotorPort.B;
		datas[2].label = MotorPort.C.ToString();
		datas[2].value = MotorPort.C;
		datas[3].label = MotorPort.D.ToString();
		datas[3].value = MotorPort.D;

		optionGroup = settingsPopup.AddOptionGroup(datas, true);
		
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		// The string argument is whatever DisplayValue returns for the current selection, placed
		// inside quotes.
		return CodeGenerator.Line("brain.selectSVM(\"" + optionGroup.DisplayValue() + "\");");
	}
}
