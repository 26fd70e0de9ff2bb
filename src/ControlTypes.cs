/// <summary>
/// Values for ControlData.type.
/// </summary>
public class ControlTypes {
	public const int NONE = 0;
}
