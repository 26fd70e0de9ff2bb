/// <summary>
/// Emits brain.motorsSetPowerPercent(n);, with n the integer from a percent slider, such as 50.
/// </summary>
public class CodeMotorsSetPower : CodeWithSlider
{
	protected override void CustomizeSettings()
	{
		slider = settingsPopup.AddSlider(Slider.ValueType.Percent);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsSetPowerPercent(" + slider.IntValue() + ");");
	}
}
