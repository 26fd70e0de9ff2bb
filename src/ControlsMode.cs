/// <summary>
/// Edit lets controls be moved and set up; Interactive makes them respond to the user.
/// </summary>
public enum ControlsMode {
	Edit,
	Interactive
}
