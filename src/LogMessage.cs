/*
 * Holds one remote-log entry, made of a session id, a whole-second timestamp and the message text,
 * as RemoteLogger queues and serializes it.
 */
using UnityEngine;
using SimpleJsonExtensions;

public class LogMessage {
	public string session;
	public int timeStamp;
	public string message;
	
	public LogMessage(string _session, int _timeStamp, string _message) {
		this.session = _session;
		this.timeStamp = _timeStamp;
		this.message = _message;
	}
	
}
