/// <summary>
/// Customize this component.
/// </summary>
public class CodeEnd : CodeComponent {

	/// <summary>
	/// Constructor for CodeEnd.
	/// </summary>
	public CodeEnd () : base () {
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
		// The indent is removed before the brace is written, so "}" lines up with the header that
		// opened the block.
		CodeGenerator.RemoveTab ();
		return CodeGenerator.Line ("}");
	}

}
