/// <summary>
/// Customize this code component.
/// </summary>
public class CodeCall : CodeWithDropdown {

	/// <summary>
	/// Constructor for CodeCall.
	/// </summary>
	public CodeCall () : base () {
	}

	/// <summary>
	/// Customize basic settings for this blick.
	/// </summary>
	protected override void CustomizeSettings () {
		// Add dropdown menu of existing procedures.
		OptionData[] options = this.titleManager.componentMap.GetProcedureOptions ();		
		this.dropdown = settingsPopup.AddDropdown (options, 460);
		base.CustomizeSettings ();
	}

	/// <summary>
	/// Refresh the settings of this.
	/// </summary>
	public override void RefreshSettings () {
		// Procedures can be added or renamed after this block is made, so the list is rebuilt on
		// each refresh.
		this.dropdown.data = this.titleManager.componentMap.GetProcedureOptions();
		base.RefreshSettings ();
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		// The name comes from the selected label, so it must match the name a CodeProcedure block
		// builds with the same prefixes.
		return CodeGenerator.Line (CodeGenerator.userContentPrefix + CodeGenerator.userProcedure + this.dropdown.selectedData.label + "();");
	}
}
