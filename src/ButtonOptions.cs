/// <summary>
/// Icon shown on a driver button; Blank hides the icon.
/// </summary>
public enum ButtonOptions {
	Blank,
	Up,
	Down,
	Left,
	Right
}
