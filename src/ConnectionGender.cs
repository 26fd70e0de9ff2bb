/// <summary>
/// A connector joins only one of the other gender.
/// </summary>
public enum ConnectionGender {
	Male,
	Female
}
