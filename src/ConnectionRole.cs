/// <summary>
/// Parent connectors hold the block attached to them; a block's Child connector is the one it
/// hangs from.
/// </summary>
public enum ConnectionRole {
	Parent,
	Child
}
