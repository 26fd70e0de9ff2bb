/// <summary>
/// Emits "while (!(cond) &amp;&amp; brain.isRunning) {", whose only indented statement is
/// brain.wait(0);. Execution therefore waits until the condition (TRUE by default) holds or the
/// program stops.
/// </summary>
public class CodeWaitUntil : CodeComponent
{
	protected override void CustomizeSettings()
	{
	}

	protected override string GenerateComponentCode()
	{
		string logicCode = "while (!(";
		if(logicConnection != null && logicConnection.attachedConnection != null){
			logicCode += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			logicCode += "TRUE";
		}
		logicCode += ") && brain.isRunning) {";
		string code = CodeGenerator.Line(logicCode);
		CodeGenerator.AddTab();
		code += CodeGenerator.Line("brain.wait(0);");
		CodeGenerator.RemoveTab();
		code += CodeGenerator.Line("}");

		return code;
	}
}
