/// <summary>
/// Emits "while (true &amp;&amp; brain.isRunning) {", then the indented body from procedure
/// connection A. A brain.communicate() call ends every pass, followed by "}".
/// </summary>
public class CodeLoop : CodeComponent
{
	protected override void CustomizeSettings()
	{
	}

	protected override string GenerateComponentCode()
	{
		string code = CodeGenerator.Line("while (true && brain.isRunning) {");
		CodeGenerator.AddTab();
		if(alternateProcedureConnectionA != null && alternateProcedureConnectionA.attachedConnection != null){
			code += alternateProcedureConnectionA.attachedConnection.parentComponent.GenerateCode();
		}
		code += CodeGenerator.Line("brain.communicate();");
		CodeGenerator.RemoveTab();
		code += CodeGenerator.Line("}");

		return code;
	}
}
