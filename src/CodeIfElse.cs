/// <summary>
/// Two-branch conditional that emits a communicate line, "if (cond) {" (TRUE by default), body A,
/// "} else {", body B, and "}". Each branch is generated between its own AddTab and RemoveTab pair.
/// The shared indent level is therefore back where it started once the closing brace is written,
/// even when a branch is empty.
/// </summary>
public class CodeIfElse : CodeComponent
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
		code += CodeGenerator.Line("} else {");
		CodeGenerator.AddTab();

		if(alternateProcedureConnectionB != null && alternateProcedureConnectionB.attachedConnection != null){
			code += alternateProcedureConnectionB.attachedConnection.parentComponent.GenerateCode();
		}
		
		CodeGenerator.RemoveTab();
		code += CodeGenerator.Line("}");
		return code;
	}
}
