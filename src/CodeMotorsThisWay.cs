/// <summary>
/// Statement block whose generated code is the single line brain.motorsThisWay();.
/// </summary>
public class CodeMotorsThisWay : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		return CodeGenerator.Line("brain.motorsThisWay();");
	}
}
