/*
 * Value block that emits brain.ultrasonicSensorValue(n) for sensor 0 to 5. During init it
 * registers that sensor with CodeGenerator.AddUltrasonic.
 */
using SimpleJSON;

public class CodeUSensorValue : CodeWithDropdown
{
	protected override void CustomizeSettings()
	{
        OptionData[] datas = new OptionData[6];
        for (int i = 0; i < datas.Length; i++)
        {
            datas[i].label = i.ToString();
            datas[i].value = i;
        }
		dropdown = settingsPopup.AddDropdown(datas, 110);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		// Picking 2 gives brain.ultrasonicSensorValue(2), an expression with no trailing
		// semicolon.
		return "brain.ultrasonicSensorValue(" + dropdown.selectedData.value + ")";
	}

    protected override void GenerateInitCode()
    {
        CodeGenerator.AddUltrasonic((int)dropdown.selectedData.value);
        base.GenerateInitCode();
    }
}
