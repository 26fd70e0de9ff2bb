/// <summary>
/// One value a control sends to the brain. index is the virtual sensor slot, -1 until claimed;
/// type is a ControlTypes value, or 1 for a GPS coordinate.
/// </summary>
public struct ControlData {
	public string name;
	public int index;
	public int value;
	public int type;
}
