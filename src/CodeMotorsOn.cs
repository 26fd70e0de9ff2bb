/// <summary>
/// Statement block whose generated code is the single line brain.motorsOn();.
/// </summary>
public class CodeMotorsOn : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsOn();");
	}
}
