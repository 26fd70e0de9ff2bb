/*
 * Implements ISerialPort by calling the static WinSerial functions with a port number and baud
 * rate. Only the name and baud rate are kept from the constructor. DTR, RTS and the two timeouts
 * live only in local fields that those functions do not receive.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO.Ports;

public class WinSerialPort : ISerialPort {
	
	private string portName;
	private bool isOpen = false;
	private bool dtrEnable = false;
	private bool rtsEnable = false;
	private int readTimeout = 10;
	private int writeTimeout = 10;
	private int baudRate = 9600;
	private Queue inQueue = new Queue();
	
	private static int WinSerialReadByte() {
		return 1;
	}
   
	private static int WinSerialReadBytes([In, Out] int[] data, int limit) {
		return 1;
	}
    
	private static int WinSerialWrite(byte[] data, int offset, int count) {
		return 1;
	}
    
	private static int WinSerialOpen(int port, int baud) {
		return 1;
	}
    
	private static int WinSerialClose() {
		return 1;
	}
    
	private static int WinSerialDiscardInBuffer() {
		return 1;
	}
    
	private static int WinSerialDiscardOutBuffer() {
		return 1;
	}
    
	public WinSerialPort (string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) {
		this.portName = portName;
		this.baudRate = baudRate;
	}
	
	/// <summary>
	/// Refills inQueue from one bulk read of up to 128 values, but only when the queue is empty.
	/// Each call then returns one queued value, or -1 when the read yielded nothing.
	/// </summary>
	public int ReadByte() {
		if(this.inQueue.Count == 0) {
			int[] inBuf = new int[128];
			int qLen = WinSerialReadBytes(inBuf, 128);
			for(int i = 0; i < qLen; ++i)
				this.inQueue.Enqueue(inBuf[i]);
		}
		if(this.inQueue.Count > 0)
			return (int)this.inQueue.Dequeue();
		return -1;
	}
	
	/// <summary>
	/// Zero-length writes return without calling WinSerialWrite.
	/// </summary>
	public void Write(byte[] data, int offset, int count) {
		if(count > 0)
			WinSerialWrite(data, offset, count);
	}
	
	public bool DtrEnable {
		get {
			return this.dtrEnable;
		}
		set {
			this.dtrEnable = value;
		}
	}
	
	public bool RtsEnable {
		get {
			return this.rtsEnable;
		}
		set {
			this.rtsEnable = value;
		}
	}
	
	public int ReadTimeout {
		get {
			return this.readTimeout;	
		}
		set {
			this.readTimeout = value;	
		}
	}
	
	public int WriteTimeout {
		get {
			return this.writeTimeout;	
		}
		set {
			this.writeTimeout = value;	
		}
	}
	
	/// <summary>
	/// The port number is the first run of digits in the name, so \\.\COM22 opens port 22; a name
	/// without digits makes int.Parse throw. IsOpen then reflects whether WinSerialOpen returned a
	/// positive value.
	/// </summary>
	public void Open() {
		string portVal = Regex.Match(this.portName, @"\d+").Value;
		int port = int.Parse(portVal);
		int ret = WinSerialOpen (port, this.baudRate);
		if(ret > 0)
			this.isOpen = true;
		else
			this.isOpen = false;
	}
	
	public bool IsOpen {
		get {
			return this.isOpen;	
		}
	}
	
	public string PortName {
		get {
			return this.portName;	
		}
	}
	
	/// <summary>
	/// isOpen is cleared before WinSerialClose runs, whatever that call returns.
	/// </summary>
	public void Close() {
		this.isOpen = false;
		WinSerialClose();
	}
	
	public void DiscardOutBuffer() {
		WinSerialDiscardOutBuffer();
	}
	
	public void DiscardInBuffer() {
		WinSerialDiscardInBuffer();
	}
}
