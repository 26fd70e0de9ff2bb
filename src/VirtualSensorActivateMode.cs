/// <summary>
/// When a virtual sensor reports its reading: always, after a tap toggles it on, or while held.
/// </summary>
public enum VirtualSensorActivateMode {
	AlwaysOn,
	Toggle,
	PressAndHold
}
