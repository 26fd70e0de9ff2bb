/// <summary>
/// Block that calls communicate and then breaks out of a loop.
/// </summary>
public class CodeBreak : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = CodeGenerator.Line("brain.communicate();");
		code += CodeGenerator.Line("break;");
		return code;
	}
}
