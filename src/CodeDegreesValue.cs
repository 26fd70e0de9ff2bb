/*
 * Value block whose code is just the degrees slider's integer, such as 90, for use inside other
 * expressions.
 */
using SimpleJSON;

public class CodeDegreesValue : CodeWithSlider
{
    protected override void CustomizeSettings()
    {
        slider = settingsPopup.AddSlider(Slider.ValueType.Degrees);
        base.CustomizeSettings();
    }

    protected override string GenerateComponentCode()
    {
        return slider.IntValue().ToString();
    }
}
