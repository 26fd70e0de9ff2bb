/// <summary>
/// Statement block whose generated code is the single line brain.motorsReverse();.
/// </summary>
public class CodeMotorsReverse : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsReverse();");
	}
}
