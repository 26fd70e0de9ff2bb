/// <summary>
/// Choices of the boolean value block; the names are shown as its labels.
/// </summary>
public enum BooleanValue {
	TRUE,
	FALSE
}
