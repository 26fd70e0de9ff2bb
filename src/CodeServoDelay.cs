/// <summary>
/// Customize code for servo delay components.
/// </summary>
public class CodeServoDelay : CodeWithOptionGroup {

	/// <summary>
	/// Constructor for CodeServoDelay.
	/// </summary>
	public CodeServoDelay () : base () {
	}

	/// <summary>
	/// Customize the basic settings for this component.
	/// </summary>
	protected override void CustomizeSettings () {
		OptionData[] options = new OptionData [] {
			new OptionData () {
				label = ServoPort.A.ToString (),
				value = ServoPort.A
			},
			new OptionData () {
				label = ServoPort.B.ToString (),
				value = ServoPort.B
			},
			new OptionData () {
				label = ServoPort.C.ToString (),
				value = ServoPort.C
			},
			new OptionData () {
				label = ServoPort.D.ToString (),
				value = ServoPort.D
			}
		};
		
		// The option group must exist before the base settings run.
		this.optionGroup = settingsPopup.AddOptionGroup (options, true);
		base.CustomizeSettings ();
	}

	/// <summary>
	/// Generate the code for this component and its children.
	/// </summary>
	protected override string GenerateComponentCode () {
		// The port letter is quoted as a string argument, so the generated call reads like
		// brain.setServosDelay("A", 250); for port A with 250 attached.
		string code = "brain.setServosDelay(\"" + this.optionGroup.DisplayValue () + "\", ";
			if (this.valueConnectionA != null && this.valueConnectionA.attachedConnection != null) {
				code += this.valueConnectionA.attachedConnection.parentComponent.GenerateCode ();
			} else {
				// With nothing attached the delay argument falls back to 0, so the line stays
				// valid code.
				code += "0";
			}
		code += ");";
		return CodeGenerator.Line (code);
	}
}
