/// <summary>
/// Operators of the and/or block; the names are shown as its labels.
/// </summary>
public enum LogicOperator {
	AND,
	OR
}
