/// <summary>
/// Operators offered by the compare block, in the order of its option group.
/// </summary>
public enum ComparisonOperator {
	LessThan,
	GreaterThan,
	LessThanOrEqual,
	GreaterThanOrEqual,
	Equal
}
