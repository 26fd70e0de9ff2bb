/// <summary>
/// Customize this code component.
/// </summary>
public class CodeMain : CodeComponent {

	/// <summary>
	/// Constructor for CodeMain.
	/// </summary>
	public CodeMain () : base () {
	}

	/// <summary>
	/// Customize basic settings for this blick.
	/// </summary>
	protected override void CustomizeSettings () {
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		string code = CodeGenerator.Line ("void " + CodeGenerator.userContentPrefix + "Main() {");
		// Added after the header so the body and local declarations are indented one level deeper.
		CodeGenerator.AddTab();

		// Look for all user-created local variables in order to declare up front.
		CodeMakeLocal[] locals = this.GetComponentsInChildren<CodeMakeLocal>();
		// All locals anywhere under this block are declared at the top, so a variable can be used
		// before its own block appears.
		foreach (CodeMakeLocal local in locals) {
			code += local.GenerateDefinition ();
		}
		// A blank line separates the declarations from the body only when there are any.
		if (locals.Length > 0) {
			code += CodeGenerator.Line (string.Empty);
		}

		return code;
	}

}
