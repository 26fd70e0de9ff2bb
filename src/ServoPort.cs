/// <summary>
/// Servo ports of the brain; the names go into the generated code.
/// </summary>
public enum ServoPort {
	A,
	B,
	C,
	D
}
