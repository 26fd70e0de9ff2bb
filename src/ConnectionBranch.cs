/// <summary>
/// Groups a block's connectors: a plug and the socket it passes the chain on through share a
/// branch, while the A and B alternate paths each have their own.
/// </summary>
public enum ConnectionBranch {
	Main,
	A,
	B
}
