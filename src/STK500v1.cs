using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Talks STK500v1 to the brain's bootloader over a pair of in-memory streams: output carries
/// commands to the device and input carries its replies. LoadFileString parses the Intel HEX on the
/// caller's thread; tryToConnect runs the rest on a background thread, which the caller follows
/// through getProtocolState and getProgress. Time comes only from the UnityBridge, and log lines
/// are queued and handed to the Logger from getProtocolState, on the caller's thread.
/// </summary>
public class STK500v1 {
	
	private const byte STK_OK = 0x10;
	private const byte STK_INSYNC = 0x14;
	private const byte CRC_EOP = 0x20;
	private const byte STK_GET_SYNC = 0x30;
	private const byte STK_ENTER_PROGMODE = 0x50;
	private const byte STK_LEAVE_PROGMODE = 0x51;
	private const byte STK_LOAD_ADDRESS = 0x55;
	private const byte STK_PROG_PAGE = 0x64;
	
	private const int PAGE_SIZE = 128;
	private const int SKETCH_SIZE = 0x7E00; // the bootloader lives above this
	private const long CONNECT_TIMEOUT = 750;
	private const long READ_TIMEOUT = 1000;
	
	public int maxConnectionAttempts = 10;
	
	private CircularStream output;
	private CircularStream input;
	private Stk500Helpers.Logger logger;
	private Stk500Helpers.UnityBridge unityBridge;
	private bool connectAndDetectOnly;
	
	private byte[] image = null; // the sketch area, 0xFF where the hex has no data
	private List<int> pages = new List<int>(); // byte addresses of the pages holding data, ascending
	
	private volatile Stk500Helpers.ProtocolState state = Stk500Helpers.ProtocolState.IDLE;
	private volatile int progress = 0;
	private volatile bool stopRequested = false;
	private Thread thread = null;
	private Queue<string> logLines = new Queue<string>();
	
	public STK500v1(CircularStream output, CircularStream input, Stk500Helpers.Logger logger, Stk500Helpers.UnityBridge unityBridge, bool connectAndDetectOnly) {
		this.output = output;
		this.input = input;
		this.logger = logger;
		this.unityBridge = unityBridge;
		this.connectAndDetectOnly = connectAndDetectOnly;
	}
	
	/// <summary>
	/// Call on the main thread: besides the state, this passes queued log lines to the Logger.
	/// </summary>
	public Stk500Helpers.ProtocolState getProtocolState() {
		lock(this.logLines) {
			while(this.logLines.Count > 0) {
				this.logger.log(this.logLines.Dequeue());
			}
		}
		return this.state;
	}
	
	/// <summary>
	/// Upload progress from 0 to 100; always 0 in detect-only mode.
	/// </summary>
	public int getProgress() {
		return this.progress;
	}
	
	/// <summary>
	/// Parses the Intel HEX text into a flash image: READY on success, ERROR_PARSE_HEX otherwise.
	/// In detect-only mode the hex is not needed (it is null then) and the state is READY.
	/// </summary>
	public void LoadFileString(string hex) {
		if(this.connectAndDetectOnly) {
			this.setState(Stk500Helpers.ProtocolState.READY);
			return;
		}
		this.image = new byte[SKETCH_SIZE];
		for(int i = 0; i < SKETCH_SIZE; i++) {
			this.image[i] = 0xFF;
		}
		this.pages.Clear();
		if(this.parseHex(hex)) {
			this.queueLog("STK500v1: hex parsed, " + this.pages.Count + " pages to write");
			this.setState(Stk500Helpers.ProtocolState.READY);
		} else {
			this.setState(Stk500Helpers.ProtocolState.ERROR_PARSE_HEX);
		}
	}
	
	/// <summary>
	/// Starts the background thread; only from READY, so a final state stays final.
	/// </summary>
	public void tryToConnect() {
		if(this.state != Stk500Helpers.ProtocolState.READY)
			return;
		this.setState(Stk500Helpers.ProtocolState.CONNECTING);
		this.thread = new Thread(this.run);
		this.thread.IsBackground = true;
		this.thread.Start();
	}
	
	/// <summary>
	/// Ends the thread and waits for it, so the streams are not touched once this returns. The
	/// thread only sleeps a few milliseconds at a time, so the wait is short.
	/// </summary>
	public void stop() {
		this.stopRequested = true;
		if(this.thread != null && this.thread != Thread.CurrentThread) {
			this.thread.Join();
		}
	}
	
	private void run() {
		if(!this.sync()) {
			if(!this.stopRequested)
				this.setState(Stk500Helpers.ProtocolState.ERROR_CONNECT);
			return;
		}
		if(!this.connectAndDetectOnly) {
			if(!this.command(new byte[] { STK_ENTER_PROGMODE, CRC_EOP })) {
				this.fail(Stk500Helpers.ProtocolState.ERROR_READ, "ENTER_PROGMODE");
				return;
			}
			this.setState(Stk500Helpers.ProtocolState.WRITING);
			for(int i = 0; i < this.pages.Count; i++) {
				if(!this.writePage(this.pages[i])) {
					this.fail(Stk500Helpers.ProtocolState.ERROR_WRITE, "page at " + this.pages[i]);
					return;
				}
				this.progress = (i + 1) * 100 / this.pages.Count;
			}
			this.progress = 100;
			// The caller reads progress once per frame: holding 100 for two frames lets it see the
			// upload complete before FINISHED ends the upload on its side.
			if(!this.waitFrames(2))
				return;
		}
		// Leaving the bootloader starts the sketch.
		if(!this.command(new byte[] { STK_LEAVE_PROGMODE, CRC_EOP })) {
			this.fail(Stk500Helpers.ProtocolState.ERROR_READ, "LEAVE_PROGMODE");
			return;
		}
		this.setState(Stk500Helpers.ProtocolState.FINISHED);
	}
	
	private bool sync() {
		for(int attempt = 1; attempt <= this.maxConnectionAttempts && !this.stopRequested; attempt++) {
			this.queueLog("STK500v1: GET_SYNC attempt " + attempt);
			this.input.Flush();
			this.output.Write(new byte[] { STK_GET_SYNC, CRC_EOP }, 0, 2);
			if(this.waitForReply(CONNECT_TIMEOUT))
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// LOAD_ADDRESS takes the word address, low byte first; PROG_PAGE takes the length high byte
	/// first, then 'F' for flash, then the data.
	/// </summary>
	private bool writePage(int address) {
		int wordAddress = address / 2;
		if(!this.command(new byte[] { STK_LOAD_ADDRESS, (byte)(wordAddress & 0xFF), (byte)(wordAddress >> 8), CRC_EOP }))
			return false;
		byte[] cmd = new byte[PAGE_SIZE + 5];
		cmd[0] = STK_PROG_PAGE;
		cmd[1] = (byte)(PAGE_SIZE >> 8);
		cmd[2] = (byte)(PAGE_SIZE & 0xFF);
		cmd[3] = (byte)'F';
		Buffer.BlockCopy(this.image, address, cmd, 4, PAGE_SIZE);
		cmd[PAGE_SIZE + 4] = CRC_EOP;
		return this.command(cmd);
	}
	
	private bool command(byte[] cmd) {
		if(this.stopRequested)
			return false;
		this.output.Write(cmd, 0, cmd.Length);
		return this.waitForReply(READ_TIMEOUT);
	}
	
	/// <summary>
	/// Waits for INSYNC followed by OK; anything before them is stale and skipped.
	/// </summary>
	private bool waitForReply(long timeout) {
		long startTime = this.unityBridge.getMillis();
		byte[] one = new byte[1];
		byte last = 0;
		while(!this.stopRequested) {
			if(this.input.Read(one, 0, 1) == 1) {
				if(last == STK_INSYNC && one[0] == STK_OK)
					return true;
				last = one[0];
			} else if(this.unityBridge.getMillis() - startTime >= timeout) {
				return false;
			} else {
				Thread.Sleep(2);
			}
		}
		return false;
	}
	
	/// <summary>
	/// getMillis is the host's frame time, so it changes once per frame.
	/// </summary>
	private bool waitFrames(int frames) {
		long seen = this.unityBridge.getMillis();
		while(frames > 0) {
			if(this.stopRequested)
				return false;
			Thread.Sleep(2);
			long now = this.unityBridge.getMillis();
			if(now != seen) {
				seen = now;
				frames--;
			}
		}
		return true;
	}
	
	private void fail(Stk500Helpers.ProtocolState error, string what) {
		if(this.stopRequested)
			return;
		this.queueLog("STK500v1: no reply to " + what);
		this.setState(error);
	}
	
	private void setState(Stk500Helpers.ProtocolState newState) {
		this.state = newState;
	}
	
	private void queueLog(string line) {
		lock(this.logLines) {
			this.logLines.Enqueue(line);
		}
	}
	
	/// <summary>
	/// Records are ":LLAAAATT" + data + checksum, split on ':' as line breaks may be missing. Type
	/// 00 is data, 01 the end, 02 and 04 set the base address, 03 and 05 (start address) are
	/// ignored. All bytes of a record sum to 0 mod 256. Data must fit below the bootloader.
	/// </summary>
	private bool parseHex(string hex) {
		if(hex == null)
			return false;
		string[] records = hex.Split(':');
		if(records.Length < 2 || records[0].Trim().Length > 0)
			return false;
		bool[] used = new bool[SKETCH_SIZE / PAGE_SIZE];
		int baseAddress = 0;
		for(int r = 1; r < records.Length; r++) {
			string record = records[r].Trim();
			if(record.Length < 10 || record.Length % 2 != 0)
				return false;
			byte[] bytes = new byte[record.Length / 2];
			int sum = 0;
			for(int i = 0; i < bytes.Length; i++) {
				int high = hexDigit(record[i * 2]);
				int low = hexDigit(record[i * 2 + 1]);
				if(high < 0 || low < 0)
					return false;
				bytes[i] = (byte)(high * 16 + low);
				sum += bytes[i];
			}
			int count = bytes[0];
			if((sum & 0xFF) != 0 || bytes.Length != count + 5)
				return false;
			int address = (bytes[1] << 8) | bytes[2];
			int type = bytes[3];
			if(type == 0x00) {
				for(int i = 0; i < count; i++) {
					int at = baseAddress + address + i;
					if(at >= SKETCH_SIZE)
						return false;
					this.image[at] = bytes[4 + i];
					used[at / PAGE_SIZE] = true;
				}
			} else if(type == 0x01) {
				break;
			} else if(type == 0x02 && count == 2) {
				baseAddress = ((bytes[4] << 8) | bytes[5]) << 4;
			} else if(type == 0x04 && count == 2) {
				baseAddress = ((bytes[4] << 8) | bytes[5]) << 16;
			} else if(type != 0x03 && type != 0x05) {
				return false;
			}
		}
		for(int p = 0; p < used.Length; p++) {
			if(used[p])
				this.pages.Add(p * PAGE_SIZE);
		}
		return true;
	}
	
	private static int hexDigit(char c) {
		if(c >= '0' && c <= '9')
			return c - '0';
		if(c >= 'A' && c <= 'F')
			return c - 'A' + 10;
		if(c >= 'a' && c <= 'f')
			return c - 'a' + 10;
		return -1;
	}
}
