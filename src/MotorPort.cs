/// <summary>
/// Motor ports of the brain; the names go into the generated code.
/// </summary>
public enum MotorPort {
	A,
	B,
	C,
	D
}
