/*
 * Drives a Bluetooth link and an STK500v1 bootloader session from Unity's frame loop. The
 * BrainBridge object reports adapter, discovery, connection and data events through the public
 * string callbacks, which fill connectedDevice and bluetoothInputStream. Connect and
 * LoadDataFromIntelHex only raise runConnectOrLoad. The next Update then restarts the
 * ConnectAndLoad coroutine, which re-establishes the link and starts STK500v1 on outputStream and
 * inputStream. FixedUpdate moves those two streams to and from the device. Update follows the
 * protocol state during an upload; once linked it relays bytes to and from the public comm streams
 * under a heartbeat watchdog, and otherwise flushes the streams and schedules reconnects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System;

public class BrainBridgeController : MonoBehaviour, Stk500Helpers.Logger, Stk500Helpers.UnityBridge {
	
	public delegate void StatusUpdateDelegate(Stk500Helpers.ProtocolState state);
	/// <summary>
	/// Called synchronously from updateState on every call, including calls that repeat the current
	/// state, so after a missed heartbeat subscribers see DISCONNECTING and then MISSED_HEARTBEAT
	/// in the same frame.
	/// </summary>
	public StatusUpdateDelegate statusUpdateDelegate;
	
	public delegate void FoundBleDeviceDelegate(string deviceName, string uuid);
	public FoundBleDeviceDelegate foundBleDeviceDelegate;
	
	/// <summary>
	/// Matched as a prefix, not an exact name: FoundPairedDevice and FoundDevice connect to any
	/// device whose name starts with it.
	/// </summary>
	public string bluetoothDeviceName = "PCS-BT";
	public string bluetoothLowEnergyDeviceName = "HMSoft";
	public string bluetoothLowEnergyUUID = "3FD4F081-FCC4-65EE-E6FF-A81A3DC7ADB7"; 
	public bool filterByUUID = true;
	public bool tryAllPorts = true;
	public string arduinoSerialPort = @"\\.\COM22";
	
	public bool enableDebugLog = true;
	public bool enableInitialReconnect = true;
	public bool enableAutoReconnect = true;
	public float reconnectDelay = 3.0f;
	public bool enableHeartbeatDetection = true;
	public float heartbeatDetectionInterval = 5.0f;
	public string debugLogServerUrl = "http://logs.example:8080";
	public bool useDebugLogServer = true;	
	public int maximumBootloaderResetAttempts = 10;
	public float bleDisconnectInterval = 3.0f;
	public float bluetoothDisconnectInterval = 3.0f;
	/// <summary>
	/// Packet frequency wanted for the bridge. It is set to bleUploadPacketFrequency when an upload
	/// starts and to bleControlPacketFrequency once linked, and FixedUpdate pushes it whenever it
	/// differs from realBlePacketFrequency.
	/// </summary>
	private int blePacketFrequency = 50;
	public int bleUploadPacketFrequency = 15;
	public int bleControlPacketFrequency = 40;
	/// <summary>
	/// Last value sent to the bridge. Because it starts at 20 against 50, the first FixedUpdate
	/// after the bridge exists sends 50.
	/// </summary>
	private int realBlePacketFrequency = 20;
	/// <summary>
	/// Copied from bluetoothDisconnectInterval in Start and added to reconnectDelay for every wait
	/// window, so with defaults a window lasts 3 + 3 = 6 seconds.
	/// </summary>
	private float disconnectInterval = 3.0f; 
	private string version = "1.0";
	
	private float lastFrameTime = 0f;
	/// <summary>
	/// Holds messages until Update passes them to currentLogger; log only enqueues after
	/// createLogger has run, so currentLogger is set whenever this queue has entries.
	/// </summary>
	private Queue<string> logQueue = new Queue<string>(0);
	
	private Thread openPortThread;
	private bool isUploading = false;
	private bool wasUploading = false;
	private bool wasError = false;
	private string currentFileData = null;
	public bool useSocketSerialProxy = false;
	private bool connectAndDetectOnly = false;
	private bool runConnectOrLoad = false;
	private bool isConnected = false;
	/// <summary>
	/// Seconds left before a heartbeat counts as missed. Update counts it down while linked, every
	/// received byte resets it to heartbeatDetectionInterval, and the connect coroutines keep
	/// resetting it while they wait.
	/// </summary>
	private float watchDogTimer = 0f;
	/// <summary>
	/// Time of the last disconnect or reconnect attempt; auto-reconnect fires once reconnectDelay
	/// seconds have passed since this time.
	/// </summary>
	private float disconnectTime = 0f;
	/// <summary>
	/// Allows auto-reconnect in Update. It is set by Connect when enableInitialReconnect is on and
	/// on reaching LINKED, and it is cleared by Disconnect.
	/// </summary>
	private bool wasConnected = false;
	
	/// <summary>
	/// Tracked from adapter info messages; while it is false, Connect creates the bridge and then
	/// returns without connecting.
	/// </summary>
	private bool adapterIsOn = false;
	
	/// <summary>
	/// Protocol-side pair: STK500v1 writes to outputStream and reads from inputStream, while
	/// FixedUpdate sends outputStream to the device and fills inputStream from
	/// bluetoothInputStream. Once linked, Update relays inputStream to commInputStream and
	/// commOutputStream to outputStream.
	/// </summary>
	private CircularStream inputStream = new CircularStream(100000);
	private CircularStream outputStream = new CircularStream(100000);
	public CircularStream commInputStream = new CircularStream(100000);
	public CircularStream commOutputStream = new CircularStream(100000);
	/// <summary>
	/// Raw bytes decoded by DataReceived, which wait here for the next FixedUpdate.
	/// </summary>
	private CircularStream bluetoothInputStream = new CircularStream(100000);
    
	private RemoteLogger currentLogger = null;
	private bool loggerIsInit = false;
	/// <summary>
	/// wasSessionError limits log uploads to one per ConnectAndLoad session, and needsUpload asks
	/// Update to start that upload.
	/// </summary>
	private bool wasSessionError = false;
	private bool needsUpload = false;
	
	private STK500v1 stk500 = null;
	public bool useMonoSerialPort = false;
	/// <summary>
	/// Device id from DeviceConnected; an empty string is the only test for "no link" used
	/// throughout.
	/// </summary>
	private string connectedDevice = string.Empty;
	private bool portOpened = false;
	/// <summary>
	/// Last STK500v1 state already reported; Update acts only when the protocol's state differs
	/// from it.
	/// </summary>
	private Stk500Helpers.ProtocolState lastState = Stk500Helpers.ProtocolState.IDLE;
	private Stk500Helpers.ProtocolState currentState = Stk500Helpers.ProtocolState.IDLE;
	
	private int loggerID = 0;
	
	private Queue debugQueue = new Queue();
	
	private byte[] outputData = new byte[512];
	private byte[] inputData = new byte[512];
	
	private BrainBridge brainBridge = null;
	private int currentPairedDeviceCount = 0;
	private int currentPairedIndex = 0;
	
	private int bytesRead = 0; // counts the bytes that are actually read in a read from either input stream
	
	/// <summary>
	/// Returns Time.time as cached by the last Start or Update, not the live value.
	/// </summary>
	public float getTime() {
		return this.lastFrameTime;
	}
	
	/// <summary>
	/// Same cached time in whole milliseconds, truncated: 2.5 s gives 2500.
	/// </summary>
	public long getMillis() {
		return (long)(this.lastFrameTime * 1000.0f);
	} 
    
	/// <summary>
	/// Both overloads behave the same way. They write to the Unity console when enableDebugLog is
	/// on, and, once createLogger has run, they queue the text for Update to pass to the remote
	/// logger.
	/// </summary>
	public void log(string message, String level) {
		if(this.enableDebugLog) {
			Debug.Log("(L) : " + message);
		}
		if(this.useDebugLogServer && this.loggerIsInit) {
			this.logQueue.Enqueue(message);
		}
	}
	
	public void log(string message) {
		if(this.enableDebugLog) {
			Debug.Log("(L) : " + message);
		}
		if(this.useDebugLogServer && this.loggerIsInit) {
			this.logQueue.Enqueue(message);
		}
	}
	
	/// <summary>
	/// Reports STK500v1 progress only during an upload; at any other time it returns 1.0, including
	/// before any upload has run.
	/// </summary>
	public float getProgress() {
		if(this.isUploading)
			return (float)this.stk500.getProgress ();
		return 1.0f;
	}
	
	public Stk500Helpers.ProtocolState getState() {
		return this.currentState;
	}
	
	/// <summary>
	/// Starts a fresh remote log session. Older child loggers are deactivated so StartUpload
	/// ignores them, and those already flagged for removal are destroyed. The new logger becomes
	/// currentLogger, and the configuration is then logged as the session's first entries.
	/// </summary>
	private void createLogger() {
		RemoteLogger[] loggers = this.gameObject.GetComponentsInChildren<RemoteLogger>();
		// Walks backward over the array returned by GetComponentsInChildren; Destroy takes effect
		// only at the end of the frame.
		for(int i = loggers.Length - 1; i >= 0; --i) {
			loggers[i].isActive = false;
			if(loggers[i].NeedsRemoved()) {
				GameObject.Destroy(loggers[i].gameObject);
			}
		}
		
		GameObject logGameObject = new GameObject();
		// loggerID only grows, giving names such as "RemoteLogger 0" and then "RemoteLogger 1".
		logGameObject.name = "RemoteLogger " + this.loggerID++;
		logGameObject.transform.parent = this.gameObject.transform;
		RemoteLogger newLogger = logGameObject.AddComponent<RemoteLogger>();
		newLogger.serverUrl = this.debugLogServerUrl;
		newLogger.version = this.version;
		this.currentLogger = newLogger;
		this.loggerIsInit = true;
		
		this.log("TimeoutValues.DEFAULT = "+1000);
		this.log("TimeoutValues.CONNECT = "+750);
		this.log("TimeoutValues.READ = "+1000);
		this.log("TimeoutValues.SHORT_READ = "+1000);
		this.log("TimeoutValues.RESTART = "+1000);
		this.log("TimeoutValues.WRITE = "+1000);
		this.log("TimeoutValues.DUMP_READ = "+100);
		this.log("BluetoothDeviceName = " + this.bluetoothDeviceName);
		this.log("BluetoothLowEnergyDeviceName = " + this.bluetoothLowEnergyDeviceName);
		this.log("ArduinoSerialPort = " + this.arduinoSerialPort);
		this.log("ReconnectDelay = " + this.reconnectDelay);
		this.log("HeartbeatDetectionInterval = " + this.heartbeatDetectionInterval);
		this.log("MaxBootloaderResetAttempts = " + this.maximumBootloaderResetAttempts);
		this.log("RealBlePacketFrequency = " + realBlePacketFrequency);
		this.log("BlePacketFrequency = " + blePacketFrequency);
		this.log("adapterIsOn = " + this.adapterIsOn);
	}
	
	private void updateState(Stk500Helpers.ProtocolState state) {
		this.currentState = state;
		if(this.statusUpdateDelegate != null) {
			this.statusUpdateDelegate(state);
		}
		this.log("updateState: = "+state);
		// The first error of a session sets needsUpload, and Update then asks currentLogger to
		// send its log. Later errors in the same session do not set it again until ConnectAndLoad
		// clears wasSessionError.
		if(this.useDebugLogServer) {
			if(this.wasError && !this.wasSessionError) {
				this.wasSessionError = true;
				this.needsUpload = true;
			}
		}
	}
	
	/// <summary>
	/// Status strings carry a two-character prefix: "E:" goes to error handling and "I:" to info
	/// handling, each with the prefix removed. Anything else is only logged.
	/// </summary>
	public void BluetoothStatus(string status) {
		this.log("BluetoothStatus: = "+status);
		
		if(status.StartsWith("E:")) { //Errors
			processBluetoothError(status.Substring(2));
		}
		
		if(status.StartsWith("I:")) { // Info
			processBluetoothInfo(status.Substring(2));
		}
	}
	
	private void processBluetoothError(string error) {
		this.log("processBluetoothError: "+error);
		
		if(error.StartsWith("Unable To Connect")) {
			// The failure is ignored while a connection is in progress. Otherwise the upload ends,
			// disconnectTime is reset so auto-reconnect waits a full reconnectDelay, and
			// ERROR_CONNECT is reported.
			if(this.currentState != Stk500Helpers.ProtocolState.CONNECTING) {
				this.wasError = true;
				this.isUploading = false;
				this.disconnectTime = Time.time;
				this.updateState(Stk500Helpers.ProtocolState.ERROR_CONNECT);
			}
		}
	}
	
	private void processBluetoothInfo(string info) {
		// Info strings are matched exactly, except the connecting notice below, which is matched
		// by prefix so it can carry extra text.
		switch(info) {
			case "Adapter Off":
				this.adapterIsOn = false;
				break;
			case "Adapter Turning Off":
				this.adapterIsOn = false;
				break;
			case "Adapter On":
				this.adapterIsOn = true;
				this.brainBridge.EnableAdapter();
				break;
			case "Adapter Found":
				this.brainBridge.EnableAdapter();
				break;
			case "Adapter Enabled":
				this.adapterIsOn = true;
				break;
		}
		if(info.StartsWith("Connecting To Device")) {
			this.updateState(Stk500Helpers.ProtocolState.CONNECTING);
		}
	}
	
	/// <summary>
	/// Input is tab-separated. A header of the form "Devices Found&lt;TAB&gt;N" sets the expected
	/// count and resets the index. Every other line is "name&lt;TAB&gt;id", and each name starting
	/// with bluetoothDeviceName triggers ConnectToDevice, even when a device is already connected.
	/// Lines with fewer than two fields are ignored.
	/// </summary>
	public void FoundPairedDevice(String deviceInfo) {
		string[] values = deviceInfo.Split(new Char[]{'\t'});
		if(values.Length < 2)
			return;
		if(values[0].StartsWith("Devices Found")) {
			this.currentPairedDeviceCount = Convert.ToInt32(values[1]);
			this.currentPairedIndex = 0;
		} else {
			this.log ("FoundPairedDevice: = "+values[0]+":"+values[1]);
			if(values[0].StartsWith(this.bluetoothDeviceName)) {
				this.brainBridge.ConnectToDevice(values[1]);
			}
			this.currentPairedIndex++;
			// The count only produces the log line below; nothing else waits on it.
			if(this.currentPairedIndex == this.currentPairedDeviceCount) {
				this.log ("FoundPairedDevice: Found all paired devices");
			}
		}
	}
	
	/// <summary>
	/// Uses the same name-tab-id format as paired devices, but connects only while no device is
	/// connected.
	/// </summary>
	public void FoundDevice(String deviceInfo) {
		string[] values =  deviceInfo.Split(new Char[]{'\t'});
		this.log ("FoundDevice: = "+values[0]+":"+values[1]);
		if(values[0].StartsWith(this.bluetoothDeviceName) && this.connectedDevice.Length == 0) {
			this.brainBridge.ConnectToDevice(values[1]);
		}
	}
	
	/// <summary>
	/// Data arrives as Base64 text, and the decoded bytes wait in bluetoothInputStream for
	/// processBluetoothIO.
	/// </summary>
	public void DataReceived(String data) {
		byte[] receivedData = System.Convert.FromBase64String(data);
		this.bluetoothInputStream.Write(receivedData, 0, receivedData.Length);
	}
	
	/// <summary>
	/// Storing the id makes connectedDevice non-empty, which ConnectAndLoad polls for and which
	/// processBluetoothIO requires before moving any data.
	/// </summary>
	public void DeviceConnected(String deviceInfo) {
		string[] values = deviceInfo.Split(new Char[]{'\t'});
		if(values.Length < 2)
			return;
		this.log ("DeviceConnected: = "+values[0]+":"+values[1]);

		this.connectedDevice = values[1];
	}
	
	/// <summary>
	/// Clears the link only after bluetoothDisconnectInterval seconds. ConnectAndLoad's wait
	/// window, reconnectDelay plus the same interval, leaves room for this delay. Resetting
	/// disconnectTime restarts the auto-reconnect clock.
	/// </summary>
	private IEnumerator DeviceDisconnectedDelay(){
		yield return new WaitForSeconds(this.bluetoothDisconnectInterval);
		this.log("DeviceDisconnectedDelay");
		this.connectedDevice = string.Empty;
		this.updateState(Stk500Helpers.ProtocolState.DISCONNECTED);
		this.disconnectTime = Time.time;
		this.isConnected = false;
	}
	
	/// <summary>
	/// Only a disconnect for the currently connected id counts, and only while the state is not
	/// already DISCONNECTED. Restarting the named coroutine means repeated notices restart the
	/// delay instead of running it twice.
	/// </summary>
	public void DeviceDisconnected(String deviceInfo) {
		log("DeviceDisconnected: = "+deviceInfo);
		string[] values = deviceInfo.Split(new Char[]{'\t'});
		if(values.Length < 2)
			return;
		if(this.currentState != Stk500Helpers.ProtocolState.DISCONNECTED) {
			if(values[1] == this.connectedDevice) {
				StopCoroutine("DeviceDisconnectedDelay");
				StartCoroutine("DeviceDisconnectedDelay");
			}	
		}
	}
	
	/// <summary>
	/// Runs every FixedUpdate while a device id is set and moves at most 512 bytes in each
	/// direction per step.
	/// </summary>
	private void processBluetoothIO() {
		if(this.connectedDevice.Length > 0) { //Are we connected?
			this.bytesRead = this.outputStream.Read(this.outputData, 0, this.outputData.Length);
			if(this.bytesRead > 0) { //Are there bytes waiting to be sent?
				// SendData receives an array holding exactly the bytes read, not the whole
				// 512-byte buffer.
				byte[] sendData = new byte[this.bytesRead];
				Buffer.BlockCopy(this.outputData, 0, sendData, 0, this.bytesRead);
				this.brainBridge.SendData(this.connectedDevice, sendData);
			}
			
			this.bytesRead = this.bluetoothInputStream.Read(this.inputData, 0, this.inputData.Length);
			this.inputStream.Write(this.inputData, 0, this.bytesRead);
		}
	}
	
	/// <summary>
	/// Restarted by Update whenever runConnectOrLoad is raised. Phase one drops any existing link,
	/// phase two waits for a connection and phase three starts STK500v1. Each wait polls every 0.1
	/// s for at most reconnectDelay + disconnectInterval seconds, which is 6 s with defaults.
	/// </summary>
	IEnumerator ConnectAndLoad() {
	
		if(this.useDebugLogServer) {
			Debug.Log("+++++++++++++++++++++++++++++++++");
			this.wasSessionError = false;
			this.createLogger();
		}
		
		float startTime = Time.time;
		
		if(this.connectedDevice.Length > 0) { //Disconnect if necessary
			this.log("ConnectAndLoad:("+Time.time+") Device connected, disconnecting...");
			bool didDisconnect = false;
			string lastDevice = this.connectedDevice; 
			this.updateState(Stk500Helpers.ProtocolState.DISCONNECTING);
			this.brainBridge.DisconnectFromDevice(this.connectedDevice);
			// Refreshing the watchdog and disconnectTime while waiting keeps the heartbeat check
			// and auto-reconnect from firing in the middle of the wait.
			while(Time.time < startTime + this.reconnectDelay + this.disconnectInterval) {
				this.watchDogTimer = this.heartbeatDetectionInterval;
				this.disconnectTime = Time.time;
				if(this.connectedDevice.Length == 0) {
					didDisconnect = true;
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			
			if(didDisconnect) {
				// When the adapter is already connecting, no paired-device request is sent and the
				// next loop simply waits for that connection.
				if(this.currentState != Stk500Helpers.ProtocolState.CONNECTING){ //Sometimes the device is automatically reconnected by the adapter
					this.log("ConnectAndLoad:("+Time.time+") Device was disconnected getting paired devices...");
					this.brainBridge.GetPairedDevices();		
				} else {
					this.log("ConnectAndLoad:("+Time.time+") Device was disconnected, but a connection is in progres...");
				}
			}
		} else {
			if(this.currentState != Stk500Helpers.ProtocolState.CONNECTING) {
				this.log("ConnectAndLoad:("+Time.time+") Device was not connected getting paired devices...");
				this.brainBridge.GetPairedDevices();	
			} else {
				this.log("ConnectAndLoad:("+Time.time+") Device was not connected, but a connection is in progress...");
			}
		}
		
		// If the disconnect did not finish in time, connectedDevice is still set, so this loop
		// ends at once and the old link is reused. The actual connecting is done by
		// FoundPairedDevice and FoundDevice.
		startTime = Time.time;
		bool didConnect = false;
		while(Time.time < startTime + this.reconnectDelay + this.disconnectInterval) {
			this.watchDogTimer = this.heartbeatDetectionInterval;
			if(this.connectedDevice.Length > 0) {
				didConnect = true;
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		// A failed connection ends the coroutine with only a log entry; no state change is
		// reported here.
		if(!didConnect) {
			this.log("ConnectAndLoad:("+Time.time+") Did not connect to device...");
			yield break;
		}
		this.log("ConnectAndLoad:("+Time.time+") Connected to device running bootloader...");
		
		// The previous protocol session is stopped and both streams are flushed so leftover bytes
		// do not reach the new STK500v1.
		if(this.stk500 != null) {
			this.stk500.stop();
		}
		this.outputStream.Flush();
		this.inputStream.Flush();
		this.log("ConnectAndLoad:("+Time.time+") connectAndDetectOnly = "+this.connectAndDetectOnly);
		this.stk500 = new STK500v1(this.outputStream, this.inputStream, this, this, this.connectAndDetectOnly);
		// Resetting lastState lets Update report the new session's first state, even if it equals
		// the last state of the previous session.
		this.lastState = Stk500Helpers.ProtocolState.IDLE;
		this.stk500.maxConnectionAttempts = this.maximumBootloaderResetAttempts;
		this.isUploading = true;
		this.blePacketFrequency = this.bleUploadPacketFrequency;
		// currentFileData holds whatever LoadDataFromIntelHex last stored, or null. Connect does
		// not change it and sets connectAndDetectOnly instead.
		this.stk500.LoadFileString(this.currentFileData);
		// tryToConnect runs only if loading left the protocol READY. Any other state is picked up
		// by Update, because isUploading is already true.
		if(this.stk500.getProtocolState() == Stk500Helpers.ProtocolState.READY)
			this.stk500.tryToConnect();
		this.watchDogTimer = this.heartbeatDetectionInterval;
		yield break;
	}
	
	public void LoadPorts() {
		return;
	}
	
	/// <summary>
	/// Only stores the hex text and raises the flag; the work happens when the next Update starts
	/// ConnectAndLoad.
	/// </summary>
	public void LoadDataFromIntelHex(string hexData) {
		this.log("LoadDataFromIntelHex:");
		this.connectAndDetectOnly = false;
		this.LoadPorts();
		this.currentFileData = hexData;
		this.runConnectOrLoad = true;
	}
	
	/// <summary>
	/// Waits up to the same window for the current link to drop, then requests paired devices
	/// whether or not it did.
	/// </summary>
	IEnumerator ConnectOnly() { 
		this.watchDogTimer = this.heartbeatDetectionInterval;
		float startTime = Time.time;
		while(Time.time < startTime + this.reconnectDelay + this.disconnectInterval) {
			if(this.connectedDevice.Length == 0) {//Are we already disconnected?
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		this.log ("ConnectOnly: Getting paired devices...");
		this.brainBridge.GetPairedDevices();
		yield break;
	}
	
	/// <summary>
	/// Entry point for connecting without uploading. The timers are reset first so neither the
	/// watchdog nor auto-reconnect acts during the attempt.
	/// </summary>
	public void Connect() {
		this.watchDogTimer = this.heartbeatDetectionInterval;
		this.disconnectTime = Time.time;
		if(this.enableInitialReconnect)
			this.wasConnected = true;
		
		
		// The bridge is created lazily with this GameObject's name, so the first Connect creates
		// it even while the adapter is off.
		if(this.brainBridge == null)
			this.brainBridge = new BrainBridge(this.gameObject.name);
		
		if(!this.adapterIsOn)
			return;
		
		// A second Connect while the first is still CONNECTING is treated as a failed attempt:
		// ERROR_CONNECT is reported and any partial link is dropped.
		if(this.currentState == Stk500Helpers.ProtocolState.CONNECTING) {
			this.wasError = true;
			this.wasUploading = false;
			this.log("Connect: Connection already in progress, looks like there are no paired devices...");
			this.updateState(Stk500Helpers.ProtocolState.ERROR_CONNECT);
			if(this.connectedDevice.Length > 0) {
				this.log("Connect: disconnecting...");
				this.updateState(Stk500Helpers.ProtocolState.DISCONNECTING);
				this.brainBridge.DisconnectFromDevice(this.connectedDevice);
			}
			return;
		}
		
		// Update will start ConnectAndLoad. When no device is connected, this method also reports
		// INITIALIZING and requests paired devices right away.
		this.connectAndDetectOnly = true;
		this.runConnectOrLoad = true;
		
		if(this.connectedDevice.Length > 0) {
			this.log("Connect: Already connected, disconnecting...");
		} else if(this.currentState != Stk500Helpers.ProtocolState.CONNECTING){
			this.log("Connect: Connecting...");
			this.updateState(Stk500Helpers.ProtocolState.INITIALIZING);
			this.brainBridge.GetPairedDevices();
		}
	}
	
	/// <summary>
	/// Stops ConnectAndLoad and clears wasConnected, which stops auto-reconnect. With a live link,
	/// DISCONNECTED arrives later from DeviceDisconnectedDelay; without one it is reported here.
	/// </summary>
	public void Disconnect() {
		StopCoroutine("ConnectAndLoad");
		this.updateState(Stk500Helpers.ProtocolState.DISCONNECTING);
		if(this.connectedDevice.Length > 0) {
			this.brainBridge.DisconnectFromDevice(this.connectedDevice);
		} else {
			this.updateState(Stk500Helpers.ProtocolState.DISCONNECTED);
		}
		this.isConnected = false;
		this.wasConnected = false;
	}
	
	private DateTime epochStart;
    
	public double getTimeStamp() {		
		return (System.DateTime.UtcNow - this.epochStart).TotalSeconds;
	}
	
	void Start () {
        // The epoch is 08:00 UTC, not midnight, so timestamps are 28800 s smaller than Unix time.
        this.epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
		// Seeds Random with the timestamp truncated to whole seconds.
		UnityEngine.Random.seed = (int)this.getTimeStamp();
		// Copied only once. Later edits to bluetoothDisconnectInterval change the disconnect delay
		// but not ConnectAndLoad's wait windows.
		this.disconnectInterval = this.bluetoothDisconnectInterval;
		this.watchDogTimer = this.heartbeatDetectionInterval;
		this.log ("Start: Game Object Name: "+this.gameObject.name);
		this.lastFrameTime = Time.time;
	}
	
	/// <summary>
	/// On each physics step, syncs the packet frequency to the bridge if it changed, then moves
	/// bytes between the device and the protocol streams.
	/// </summary>
	void FixedUpdate () {
		if(this.brainBridge != null) {
			if(this.blePacketFrequency != this.realBlePacketFrequency) {
				this.realBlePacketFrequency = this.blePacketFrequency;
				this.brainBridge.SetPacketFrequency(this.blePacketFrequency);
			}
		}
		this.processBluetoothIO();
	}
	
	// Update is called once per frame
	void Update () {
		// Every queued line is passed on in this frame, before any of the state handling below.
		while(this.logQueue.Count > 0) {
			this.currentLogger.log(this.logQueue.Dequeue());
		}
		if(this.needsUpload && this.currentLogger != null) {
			Debug.Log("################################# "+this.currentLogger.isActive+", "+this.currentLogger.isUploading);
			this.needsUpload = false;
			this.currentLogger.StartUpload();
		}
		// Only one debugQueue entry is logged per frame.
		if(this.debugQueue.Count > 0) {
			this.log("Update: DQ: "+this.debugQueue.Dequeue());
		}
		
		this.lastFrameTime = Time.time;
		// Restarting by name cancels any ConnectAndLoad that is still waiting, so the latest
		// request wins.
		if(this.runConnectOrLoad) {
			this.runConnectOrLoad = false;
			StopCoroutine("ConnectAndLoad");
			StartCoroutine("ConnectAndLoad");
		}
		// isUploading is set only after stk500 is created, so stk500 is non-null in this branch.
		// Each protocol state change is handled once: error states end the upload, FINISHED marks
		// the link as connected, and the new state is then reported.
		if(this.isUploading) {
			this.wasUploading = true;
			if(this.stk500.getProtocolState() != this.lastState) {
				this.lastState = this.stk500.getProtocolState();
				switch(this.stk500.getProtocolState()) {
					case Stk500Helpers.ProtocolState.CONNECTING:
						this.log("Update: STK500v1 CONNECTING");
						this.isConnected = false;
						this.wasError = false;
						break;
					case Stk500Helpers.ProtocolState.ERROR_CONNECT:
						this.log("Update: STK500v1 ERROR_CONNECT");
						this.wasError = true;
						this.isUploading = false;
						break;
					case Stk500Helpers.ProtocolState.ERROR_PARSE_HEX:
						this.log("Update: STK500v1 ERROR_PARSE_HEX");
						this.wasError = true;
						this.isUploading = false;
						break;
					case Stk500Helpers.ProtocolState.ERROR_READ:
						this.log("Update: STK500v1 ERROR_READ");
						this.wasError = true;
						this.isUploading = false;
						break;
					case Stk500Helpers.ProtocolState.ERROR_WRITE:
						this.log("Update: STK500v1 ERROR_WRITE");
						this.wasError = true;
						this.isUploading = false;
						break;
					case Stk500Helpers.ProtocolState.FINISHED:
						this.log("Update: STK500v1 FINISHED");
						this.wasError = false;
						this.isConnected = true;
						this.isUploading = false;
						break;
					case Stk500Helpers.ProtocolState.INITIALIZING:
						this.log("Update: STK500v1 INITIALIZING");
						this.wasError = false;
						this.isUploading = false;
						break;
				}
				this.updateState(this.lastState);
			}
		} else if(this.isConnected) {
			// First frame after a clean upload: LINKED is reported once, auto-reconnect is
			// allowed, and the control packet frequency is selected.
			if(this.wasUploading && !this.wasError) {
				this.wasError = false;
				this.wasUploading = false;
				this.wasConnected = true;
				this.updateState(Stk500Helpers.ProtocolState.LINKED);
				this.watchDogTimer = this.heartbeatDetectionInterval;
				this.blePacketFrequency = this.bleControlPacketFrequency;
			}
			
			// Bytes from the device go to commInputStream and count as a heartbeat. Bytes the app
			// wrote to commOutputStream go to outputStream, to be sent on the next FixedUpdate.
			this.bytesRead = this.inputStream.Read(this.inputData, 0, this.inputData.Length);
			if(this.bytesRead > 0) {
				this.watchDogTimer = this.heartbeatDetectionInterval;
				this.commInputStream.Write(this.inputData, 0, this.bytesRead);
			}
			
			this.bytesRead = this.commOutputStream.Read(this.outputData, 0, this.outputData.Length);
			//Send Data To Bluetooth Subsystem
			if(this.bytesRead > 0) {
                this.outputStream.Write(this.outputData, 0, this.bytesRead);
			}			
			
			this.watchDogTimer -= Time.deltaTime;
			// With the default 5 s interval, five seconds without a received byte trigger this.
			// Clearing wasSessionError lets the updateState calls below request a fresh log
			// upload. Disconnect clears wasConnected, so no auto-reconnect follows, and
			// MISSED_HEARTBEAT is reported after DISCONNECTING.
			if(this.enableHeartbeatDetection && this.watchDogTimer <= 0f && this.currentState != Stk500Helpers.ProtocolState.DISCONNECTING) {
				this.log ("Update: Missed A HeartBeat Disconnecting...");
				this.wasError = true;
				this.wasSessionError = false;
				this.watchDogTimer = this.heartbeatDetectionInterval;
				this.Disconnect();
				this.updateState(Stk500Helpers.ProtocolState.MISSED_HEARTBEAT);
			}
		} else {
			// When the controller is neither uploading nor linked, all four streams are emptied
			// every frame so nothing stale is sent once a link returns.
			this.inputStream.Flush();
			this.commOutputStream.Flush();
			this.commInputStream.Flush();
			this.outputStream.Flush();
			// Example: a disconnect at t = 10 with reconnectDelay 3 leads to Connect on the first
			// frame with t ≥ 13. disconnectTime is then reset, so further attempts follow every 3
			// s.
			if(this.wasConnected && this.enableAutoReconnect) {
				float dT = Time.time - this.disconnectTime;
				if(dT >= this.reconnectDelay) {
					this.log ("Update: Reconnecting...");
					this.disconnectTime = Time.time;
					this.Connect();
				}
			}
		}
	}
    
	void OnApplicationQuit() {
		this.log ("OnApplicationQuit");
		if(this.stk500 != null)
			this.stk500.stop ();
    }
    
}
