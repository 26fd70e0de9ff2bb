/// <summary>
/// The serial port members the brain link uses, so a platform's own port class can stand in for
/// System.IO.Ports.SerialPort.
/// </summary>
public interface ISerialPort {
	int ReadByte();
	void Write(byte[] data, int offset, int count);
	bool DtrEnable { get; set; }
	bool RtsEnable { get; set; }
	int ReadTimeout { get; set; }
	int WriteTimeout { get; set; }
	void Open();
	bool IsOpen { get; }
	string PortName { get; }
	void Close();
	void DiscardOutBuffer();
	void DiscardInBuffer();
}
