/// <summary>
/// Managed side of the phone's native Bluetooth plugin. Every call is forwarded as is; the plugin
/// answers later, on the main thread, by SendMessage to the GameObject named here
/// (BluetoothStatus, FoundPairedDevice, DeviceConnected, DeviceDisconnected, DataReceived).
/// </summary>
public class BrainBridge {
	
	private string gameObjectName;
	
	/// <summary>
	/// Starting the plugin makes it report the adapter's state to gameObjectName.
	/// </summary>
	public BrainBridge(string gameObjectName) {
		this.gameObjectName = gameObjectName;
		BluetoothPlugin.Start(this.gameObjectName);
	}
	
	public void EnableAdapter() {
		BluetoothPlugin.EnableAdapter();
	}
	
	public void GetPairedDevices() {
		BluetoothPlugin.GetPairedDevices();
	}
	
	public void ConnectToDevice(string address) {
		BluetoothPlugin.ConnectToDevice(address);
	}
	
	public void DisconnectFromDevice(string address) {
		BluetoothPlugin.DisconnectFromDevice(address);
	}
	
	/// <summary>
	/// The plugin takes the bytes as they are; DataReceived hands them back as Base64.
	/// </summary>
	public void SendData(string address, byte[] data) {
		BluetoothPlugin.SendData(address, data);
	}
	
	public void SetPacketFrequency(int frequency) {
		BluetoothPlugin.SetPacketFrequency(frequency);
	}
}
