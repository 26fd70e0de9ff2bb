/// <summary>
/// Statement block whose generated code is the single line brain.beep();.
/// </summary>
public class CodeBeep : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.beep();");
	}
}
