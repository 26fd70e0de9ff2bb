/// <summary>
/// Colour families of the palette; each name is the key prefix Colors.GetColor looks up.
/// </summary>
public enum ColorSet {
	Orange,
	Red,
	Blue,
	Green,
	Pink,
	Grey,
	White
}
