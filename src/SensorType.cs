/// <summary>
/// What sits on a brain sensor port. Sent to and read from the brain as one byte, so the values
/// must stay in this order; 0 means no sensor.
/// </summary>
public enum SensorType {
	None,
	Analog,
	LED,
	Ultrasonic
}
