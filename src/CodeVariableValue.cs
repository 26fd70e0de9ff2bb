/*
 * Emits the variable name built from userContentPrefix, userVariable, then the dropdown label.
 */
using SimpleJSON;

public class CodeVariableValue : CodeWithVariable
{
	protected override string GenerateComponentCode()
	{
		return CodeGenerator.userContentPrefix + CodeGenerator.userVariable + dropdown.selectedData.label;
	}
}
