/// <summary>
/// Emits a parenthesised test that the selected user variable, named with the generator's prefixes,
/// is above zero, followed by any attached logic block's code.
/// </summary>
public class CodeBooleanVariableValue : CodeWithVariable {

	protected override string GenerateComponentCode() {
		string code = "(" + CodeGenerator.userContentPrefix + CodeGenerator.userVariable + dropdown.selectedData.label + " > 0)";
		if (logicConnection != null && logicConnection.attachedConnection != null) {
			code += " " + logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		return code;
	}
}
