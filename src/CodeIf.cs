/// <summary>
/// Statement block that emits a brain.communicate() line and then "if (cond) {", with TRUE when no
/// condition is attached. Next come the body from procedure connection A and "}". AddTab and
/// RemoveTab bracket the body, so nested lines are indented one level deeper.
/// </summary>
public class CodeIf : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = CodeGenerator.Line("brain.communicate();");
		string logicCode = "if (";
		if(logicConnection != null && logicConnection.attachedConnection != null){
			logicCode += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			logicCode += "TRUE";
		}
		logicCode += ") {";
		code += CodeGenerator.Line(logicCode);
		CodeGenerator.AddTab();

		if(alternateProcedureConnectionA != null && alternateProcedureConnectionA.attachedConnection != null){
			code += alternateProcedureConnectionA.attachedConnection.parentComponent.GenerateCode();
		}

		CodeGenerator.RemoveTab();
		code += CodeGenerator.Line("}");
		return code;
	}
}
