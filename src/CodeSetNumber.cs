/// <summary>
/// Customize this code component.
/// </summary>
public class CodeSetNumber : CodeWithVariable {

	/// <summary>
	/// Constructor for CodeSetNumber.
	/// </summary>
	public CodeSetNumber () : base () {
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		string code = CodeGenerator.userContentPrefix + CodeGenerator.userVariable + this.dropdown.selectedData.label + " = ";
			// With no value attached the variable is set to 0, as the servo delay block does.
			if (this.valueConnectionA != null && this.valueConnectionA.attachedConnection != null) {
				code += this.valueConnectionA.attachedConnection.parentComponent.GenerateCode ();
			} else {
				code += "0";
			}
		code += ";";
		return CodeGenerator.Line (code);
	}

}
