/// <summary>
/// Lets the user pick TRUE or FALSE in an option group built from BooleanValue. It emits the
/// group's display value, followed after one space by the code of any block on the logic
/// connection.
/// </summary>
public class CodeBooleanValue : CodeWithOptionGroup {

	protected override void CustomizeSettings() {
		OptionData[] items = new OptionData[2];

		items[0].label = BooleanValue.TRUE.ToString();
		items[0].value = BooleanValue.TRUE;
		items[1].label = BooleanValue.FALSE.ToString();
		items[1].value = BooleanValue.FALSE;
		
		optionGroup = settingsPopup.AddOptionGroup(items, false);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode() {
		string code = optionGroup.DisplayValue();
		if (logicConnection != null && logicConnection.attachedConnection != null) {
			code += " " + logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		return code;
	}
}
