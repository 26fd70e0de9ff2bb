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
			// With no value attached no default is filled in, unlike the servo delay block.
			if (this.valueConnectionA != null && this.valueConnectionA.attachedConnection != null) {
				code += this.valueConnectionA.attachedConnection.parentComponent.GenerateCode ();
			} 
		code += ";";
		return CodeGenerator.Line (code);
	}

}
