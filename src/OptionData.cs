/// <summary>
/// One choice in a dropdown, option group or list: the text shown and the value it stands for (an
/// int, a string or an enum member). A struct, so arrays of it can be filled in place.
/// </summary>
public struct OptionData {
	public string label;
	public object value;
}
