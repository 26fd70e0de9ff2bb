/// <summary>
/// Statement block whose generated code is the single line brain.motorsOff();.
/// </summary>
public class CodeMotorsOff : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsOff();");
	}
}
