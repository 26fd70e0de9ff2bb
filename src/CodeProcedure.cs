/// <summary>
/// Customize this code component.
/// </summary>
public class CodeProcedure : CodeWithTextEntry {

	/// <summary>
	/// Constructor for CodeProcedure.
	/// </summary>
	public CodeProcedure () : base () {
	}

	/// <summary>
	/// Customize basic settings for this blick.
	/// </summary>
	protected override void CustomizeSettings () {
		// Add text entry box for option value.
		this.textEntry = settingsPopup.AddTextEntry (TextEntry.CharacterSet.AlphaNumeric, "NAME", SettingDefaults.NextProcedureName (), 460, string.Empty);
		base.CustomizeSettings ();
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		// The opening brace is closed by a later end block, which also removes the tab added
		// below.
		string code = CodeGenerator.Line ("void " + CodeGenerator.userContentPrefix + CodeGenerator.userProcedure + this.textEntry.textValue + "() {");
		CodeGenerator.AddTab();

		// Look for all user-created local variables in order to declare up front.
		CodeMakeLocal[] locals = this.GetComponentsInChildren<CodeMakeLocal>();
		// Locals nested at any depth under this procedure are declared once at its top.
		foreach (CodeMakeLocal local in locals) {
			code += local.GenerateDefinition ();
		}
		if (locals.Length > 0) {
			code += CodeGenerator.Line (string.Empty);
		}

		return code;
	}

}
