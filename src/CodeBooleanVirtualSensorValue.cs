/// <summary>
/// Emits brain.digitalControlValue with the selected control's value, followed by any block on the
/// logic connection.
/// </summary>
public class CodeBooleanVirtualSensorValue : CodeWithControl {

	protected override string GenerateComponentCode() {
		string code = "brain.digitalControlValue(" + dropdown.selectedData.value + ")";
		if (logicConnection != null && logicConnection.attachedConnection != null) {
			code += " " + logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		return code;
	}
}
