/*
 * Value block whose code is the numeric entry's text as typed, so an entry of 12 becomes 12.
 */
using SimpleJSON;

public class CodeNumberValue : CodeWithTextEntry
{
	protected override void CustomizeSettings()
	{
		textEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.Numeric, "NUMBER", "0", 460);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		return textEntry.textValue;
	}
}
