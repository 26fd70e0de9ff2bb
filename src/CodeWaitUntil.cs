/// <summary>
/// Block that waits until the condition holds or the program stops, calling wait(0) on each pass;
/// an empty condition defaults to TRUE.
/// </summary>
public class CodeWaitUntil : CodeComponent
{
	protected override void CustomizeSettings()
	{
	}

	protected override string GenerateComponentCode()
	{
		string code = "while (!(";
		if(logicConnection != null && logicConnection.attachedConnection != null){
			code += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			code += "TRUE";
		}
		code += ") && brain.isRunning) {";
		string code2 = CodeGenerator.Line(code);
		CodeGenerator.AddTab();
		code2 += CodeGenerator.Line("brain.wait(0);");
		CodeGenerator.RemoveTab();
		code2 += CodeGenerator.Line("}");

		return code2;
	}
}
