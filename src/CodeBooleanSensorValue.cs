/// <summary>
/// Offers the numbers 0 to 7 in a settings dropdown. Generated code reads the chosen number through
/// brain.digitalSensorValue, followed by any block on the logic connection, and the init step
/// passes the same number to CodeGenerator.AddAnalog.
/// </summary>
public class CodeBooleanSensorValue : CodeWithDropdown {
	
	protected override void CustomizeSettings() {
		OptionData[] items = new OptionData[8];

		int length = items.Length;
		for (int i = 0; i < length; i++) {
			items[i].label = i.ToString();
			items[i].value = i;
		}

		dropdown = settingsPopup.AddDropdown(items, 110);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode() {
		// Choosing 3 yields "brain.digitalSensorValue(3)". A block on the logic connection adds
		// its own code after one space.
		string code = "brain.digitalSensorValue(" + dropdown.selectedData.value + ")";
		if (logicConnection != null && logicConnection.attachedConnection != null) {
			code += " " + logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		return code;
	}

	protected override void GenerateInitCode() {
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInitCode();
	}
}
