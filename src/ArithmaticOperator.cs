/// <summary>
/// Operators offered by the arithmetic block, in the order of its option group.
/// </summary>
public enum ArithmaticOperator {
	Add,
	Subtract,
	Multiply,
	Divide
}
