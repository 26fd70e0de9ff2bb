/// <summary>
/// Customize this code component.
/// </summary>
public class CodeMakeLocal : CodeWithTextEntry {

	/// <summary>
	/// Constructor for CodeMakeLocal.
	/// </summary>
	public CodeMakeLocal () : base () {
	}

	/// <summary>
	/// Customize basic settings for this blick.
	/// </summary>
	protected override void CustomizeSettings () {
		// Add text entry box for variable name.
		this.textEntry = settingsPopup.AddTextEntry (TextEntry.CharacterSet.AlphaNumeric, "NAME", SettingDefaults.NextLocalVarName (), 460, string.Empty);
		base.CustomizeSettings ();
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		// The declaration is written by the enclosing Main or procedure block instead, so nothing
		// is emitted here.
		return string.Empty;
	}

	/// <summary>
	/// Generate the code for this component as an actual definition in C#.
	/// </summary>
	public override string GenerateDefinition () {
		// Uses the same prefixes as the assignment blocks, so their dropdown labels resolve to
		// this name.
		return CodeGenerator.Line ("float " + CodeGenerator.userContentPrefix + CodeGenerator.userVariable + this.textEntry.textValue + ";");
	}

}
