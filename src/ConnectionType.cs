/// <summary>
/// Kind of connector: Procedure links statements in a chain, Value takes a number and Logic a
/// true/false predicate. Only connectors of the same kind can join.
/// </summary>
public enum ConnectionType {
	Procedure,
	Value,
	Logic
}
