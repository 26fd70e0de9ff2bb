/// <summary>
/// Block that breaks out of a loop and then calls communicate; that call comes after the break.
/// </summary>
public class CodeBreak : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = CodeGenerator.Line("break;");
		code += CodeGenerator.Line("brain.communicate();");
		return code;
	}
}
