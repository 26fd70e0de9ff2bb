/// <summary>
/// Statement block whose generated code is the single line brain.motorsThatWay();.
/// </summary>
public class CodeMotorsThatWay : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsThatWay();");
	}
}
