/// <summary>
/// One saved player profile. A struct, so SaveManager writes a changed copy back into its list.
/// </summary>
public struct PlayerSlot {
	public int Slot;
	public string Name;
	public string Tutorial;
	public string Activated;
	public string Subbed;
	public int MUID;
	public int CLASSID;
}
