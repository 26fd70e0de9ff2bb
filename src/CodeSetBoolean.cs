/// <summary>
/// Customize this code component.
/// </summary>
public class CodeSetBoolean : CodeWithVariable {

	/// <summary>
	/// Constructor for CodeSetBoolean.
	/// </summary>
	public CodeSetBoolean () : base () {
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		string code = CodeGenerator.userContentPrefix + CodeGenerator.userVariable + this.dropdown.selectedData.label + " = ";
			// With no logic block attached the variable is set to TRUE, as an empty condition is.
			if (this.logicConnection != null && this.logicConnection.attachedConnection != null) {
				code += this.logicConnection.attachedConnection.parentComponent.GenerateCode ();
			} else {
				code += "TRUE";
			}
		code += ";";
		return CodeGenerator.Line (code);
	}

}
