/*
 * Adapts System.IO.Ports.SerialPort to ISerialPort. The constructor builds the port with the given
 * line settings but leaves it closed until Open is called. Every member forwards to that port and
 * falls back to -1, false or 0 when the port field is null.
 */
using System.IO.Ports;

public class OsxSerialPort : ISerialPort {
	private SerialPort serialPort;
	private string portName;
		
	public OsxSerialPort (string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) {
		this.portName = portName;
		this.serialPort = new SerialPort (portName, baudRate, parity, dataBits, stopBits);
	}
	
	/// <summary>
	/// Returns the next byte as 0 to 255. SerialPort.ReadByte waits up to ReadTimeout milliseconds
	/// and then throws TimeoutException rather than returning -1.
	/// </summary>
	public int ReadByte() {
		if(this.serialPort != null)
			return this.serialPort.ReadByte();
		return -1;
	}
	
	public void Write(byte[] data, int offset, int count) {
		if(this.serialPort != null)
			this.serialPort.Write(data, offset, count);
	}
	
	public bool DtrEnable {
		get {
			if(this.serialPort != null)
				return this.serialPort.DtrEnable;
			return false;
		}
		set {
			if(this.serialPort != null)
				this.serialPort.DtrEnable = value;
		}
	}
	
	public bool RtsEnable {
		get {
			if(this.serialPort != null)
				return this.serialPort.RtsEnable;
			return false;
		}
		set {
			if(this.serialPort != null)
				this.serialPort.RtsEnable = value;
		}
	}
	
	/// <summary>
	/// Both timeouts are in milliseconds, as SerialPort defines them, and apply to the reads and
	/// writes made after they are set.
	/// </summary>
	public int ReadTimeout {
		get {
			if(this.serialPort != null)
				return this.serialPort.ReadTimeout;
			return 0;
		}
		set {
			if(this.serialPort != null)
				this.serialPort.ReadTimeout = value;
		}
	}
	
	public int WriteTimeout {
		get {
			if(this.serialPort != null)
				return this.serialPort.WriteTimeout;
			return 0;
		}
		set {
			if(this.serialPort != null)
				this.serialPort.WriteTimeout = value;
		}
	}
	
	public void Open() {
		if(this.serialPort != null) {
			this.serialPort.Open();
		}
	}
	
	public bool IsOpen {
		get {
			if(this.serialPort != null) {
				return this.serialPort.IsOpen;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Returns the name given to the constructor, not one read back from the port.
	/// </summary>
	public string PortName {
		get {
			return this.portName;	
		}
	}
	
	public void Close() {
		if(this.serialPort != null) {
			this.serialPort.Close();
		}
	}
	
	public void DiscardOutBuffer() {
		if(this.serialPort != null) {
			this.serialPort.DiscardOutBuffer();
		}
	}
	
	public void DiscardInBuffer() {
		if(this.serialPort != null) {
			this.serialPort.DiscardInBuffer();
		}
	}
}
