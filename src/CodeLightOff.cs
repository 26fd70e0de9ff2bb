/*
 * Statement block that switches off one of six lights chosen in a dropdown. During init code
 * generation it registers that light with CodeGenerator.AddLight.
 */
using SimpleJSON;

public class CodeLightOff : CodeWithDropdown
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
		// Choosing 4 gives brain.lightOff(4);.
		return CodeGenerator.Line("brain.lightOff(" + dropdown.selectedData.value + ");");
	}

    protected override void GenerateInitCode()
    {
        CodeGenerator.AddLight((int)dropdown.selectedData.value);
        base.GenerateInitCode();
    }
}
