/// <summary>
/// Shades of a colour set, lightest first; each name is the key suffix Colors.GetColor looks up.
/// </summary>
public enum ColorShade {
	Light,
	Medium,
	Dark,
	Darker
}
