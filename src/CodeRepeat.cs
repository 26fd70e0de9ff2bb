/*
 * Counted loop block that stores the repeat count from value connection A (0 if none) in a fresh
 * limit variable. It then emits a for loop that also stops when brain.isRunning is false.
 */
using SimpleJSON;

public class CodeRepeat : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		// Names are fetched before the body is generated, so a repeat nested in the body requests
		// its names afterwards.
		string limitName = CodeGenerator.NextLimitName();
		string iteratorName = CodeGenerator.NextIteratorName();
		string limitDeclaration = "int " + limitName + " = ";
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null){
			limitDeclaration += valueConnectionA.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			limitDeclaration += "0";
		}
		limitDeclaration += ";";
		string logicCode = "for (int " + iteratorName + " = 0; ";
		logicCode += iteratorName + " < " + limitName + " && brain.isRunning; ";
		logicCode += iteratorName + "++) {";

		// Example with limit name L and iterator i: "int L = 3;" followed by "for (int i = 0; i <
		// L && brain.isRunning; i++) {".
		string code = CodeGenerator.Line(limitDeclaration);
		code += CodeGenerator.Line(logicCode);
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
