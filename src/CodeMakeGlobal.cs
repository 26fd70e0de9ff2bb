/// <summary>
/// Customize this code component.
/// </summary>
public class CodeMakeGlobal : CodeWithTextEntry {

	/// <summary>
	/// Constructor for CodeMakeGlobal.
	/// </summary>
	public CodeMakeGlobal () : base () {
	}

	/// <summary>
	/// Customize basic settings for this blick.
	/// </summary>
	protected override void CustomizeSettings () {
		// Add text entry box for variable name.
		this.textEntry = settingsPopup.AddTextEntry (TextEntry.CharacterSet.AlphaNumeric, "NAME", SettingDefaults.NextGlobalVarName (), 460, string.Empty);
		base.CustomizeSettings ();
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		// A global block writes nothing in place; its declaration comes only from
		// GenerateDefinition.
		return string.Empty;
	}

	/// <summary>
	/// Generate the code for this component as an actual definition in C#.
	/// </summary>
	public override string GenerateDefinition () {
		// Every variable is a float, so a name typed as "speed" becomes a float with both prefixes
		// before "speed".
		return CodeGenerator.Line ("float " + CodeGenerator.userContentPrefix + CodeGenerator.userVariable + this.textEntry.textValue + ";");
	}
}
