/// <summary>
/// Types shared by STK500v1 and the object hosting it (BrainBridgeController): the protocol
/// states, which the bridge also uses for its own link states, and the two callbacks the
/// protocol needs from the Unity side.
/// </summary>
public static class Stk500Helpers {
	
	public enum ProtocolState {
		IDLE,
		INITIALIZING,
		READY,
		CONNECTING,
		READING,
		WRITING,
		FINISHED,
		LINKED,
		DISCONNECTED,
		DISCONNECTING,
		TRYING_NEXT_PORT,
		MISSED_HEARTBEAT,
		ERROR_CONNECT,
		ERROR_PARSE_HEX,
		ERROR_READ,
		ERROR_WRITE
	}
	
	public interface Logger {
		void log(string message);
		void log(string message, string level);
	}
	
	/// <summary>
	/// getMillis is the protocol's only clock.
	/// </summary>
	public interface UnityBridge {
		float getTime();
		long getMillis();
	}
}
