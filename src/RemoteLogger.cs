/*
 * Buffers log lines in memory and, when asked, ships them to an HTTP server as one session.
 * StartUpload runs SendSession, which posts device details to serverUrl/session up to three times.
 * On success it runs SendLog, which posts every queued message as a JSON array to serverUrl/log.
 * Update measures the time since the last log call; past aliveTime minus five seconds it stops
 * both coroutines and sets needsRemoved, which the owner checks before destroying the object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using HTTP;
using SimpleJsonExtensions;

public class RemoteLogger : MonoBehaviour {

	public string version = "1.0";
	public string serverUrl;
	public float ticks;
	public int logMessageBufferLength = 1000;
	public float aliveTime = 30f;
	private float startTime;
	
	public bool needsRemoved = false;
	
	public bool isActive = true;

	private string session;
		
	private DateTime epochStart;
    
    private Queue<LogMessage> messageQueue = new Queue<LogMessage>();
	
	private bool needsTimeUpdate = false;
	
	public bool isUploading = false;
	
	/// <summary>
	/// Each instance gets a new GUID as its session id, so each createLogger call starts a separate
	/// session.
	/// </summary>
	public RemoteLogger() {
		this.epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		this.session = System.Guid.NewGuid().ToString();
		this.needsRemoved = false;
	}
	
	public bool NeedsRemoved() {
		return this.needsRemoved;
	}
	
	public string getSession() {
		return this.session;	
	}
	
	/// <summary>
	/// Ignored on inactive loggers and while an upload is running. Nothing shown clears
	/// isUploading, so each logger starts at most one upload.
	/// </summary>
	public void StartUpload() {
		if(this.isActive && !this.isUploading) {
			this.isUploading = true;
			StartCoroutine("SendSession");
		}
	}
	
	/// <summary>
	/// A one-second wait comes before the first post. Each failure is logged with the remaining
	/// count before it is decremented (3, 2, 1) and is followed by another one-second wait.
	/// didTimeout stays true only if all three attempts fail.
	/// </summary>
	IEnumerator SendSession() {
		yield return new WaitForSeconds(1);
		
		int sessionAttemptCount = 3;
		bool didTimeout = true;
		while(sessionAttemptCount > 0) {
			WWWForm form = new WWWForm();	
			form.AddField("session", this.session);
			form.AddField("model", SystemInfo.deviceModel.ToString());
			form.AddField("type", SystemInfo.deviceType.ToString());
			form.AddField("os", SystemInfo.operatingSystem.ToString());
			form.AddField("uid", SystemInfo.deviceUniqueIdentifier != null ? 
				SystemInfo.deviceUniqueIdentifier.ToString() : "Undefined...");
			form.AddField("timestamp", string.Empty+this.getTimeStamp());
	        Debug.Log("RemoteLogger: "+this.gameObject.name+" Posting new session... "+this.getTimeStamp());
			WWW w = new WWW(this.serverUrl+"/session", form);		
	        yield return w;
	        Debug.Log("yield return w... "+this.getTimeStamp());
	        if (!string.IsNullOrEmpty(w.error)) {
	        	didTimeout = true;
	        	Debug.Log("RemoteLogger: Error posting new session... remaining attempts "+sessionAttemptCount);
	        	yield return new WaitForSeconds(1);
	        } else {
	        	didTimeout = false;
	            Debug.Log("RemoteLogger: Posted new session...");
	            break;
	        }
			sessionAttemptCount--;
		}
		if(!didTimeout) {
        	StartCoroutine("SendLog");
		} else {
			Debug.Log("RemoteLogger: Unable to connect to server destroying log...");
        	
        	StopCoroutine("SendLog");
			StopCoroutine("SendSession");
        	this.needsRemoved = true;
		}
	}
	
	/// <summary>
	/// Drains the whole queue at once, so messages logged after this point are not part of this
	/// post. The request is made once, with no retry.
	/// </summary>
	IEnumerator SendLog() {
		
		ArrayList messageList = new ArrayList();
		while(this.messageQueue.Count > 0) {
			LogMessage message = this.messageQueue.Dequeue();
			Hashtable messageHash = new Hashtable();
			messageHash.Add("session", message.session);
			messageHash.Add("timestamp", message.timeStamp);
			messageHash.Add("message", message.message);
			messageList.Add(messageHash);
		}
		
		string jsonString = messageList.JsonString();
		Debug.Log (jsonString);
		
		WWWForm form = new WWWForm();	
		form.AddField("data", jsonString);
		Request w = new Request(this.serverUrl+"/log", form);
		yield return w.Send();
        if (w.exception != null) {
        	Debug.Log("RemoteLogger: Error posting new log... ");
        } else {
        	Debug.Log("RemoteLogger: Posted new log...");
        }
	}
	
	private double getTimeStamp() {
		return (System.DateTime.UtcNow - this.epochStart).TotalSeconds;
	}
	
	/// <summary>
	/// Timestamps are whole seconds since the Unix epoch, taken at call time. The queue drops only
	/// one entry per call, so it holds at most logMessageBufferLength + 1 messages (1001 by
	/// default). Text over 512 characters becomes its first 500 plus "...", 503 in all; text of 501
	/// to 512 characters passes unchanged.
	/// </summary>
	public void log(string message) {
		this.needsTimeUpdate = true;
		
		if(this.messageQueue.Count > this.logMessageBufferLength) {
			this.messageQueue.Dequeue();
		}
		
		if(message.Length > 512)
			message = message.Substring(0,500)+"...";
		
		this.messageQueue.Enqueue(
			new LogMessage(this.session, (int)this.getTimeStamp(), message));
	}
	
	void Start () {
		this.startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Any log call restarts the idle clock here on the next frame. With the default aliveTime
		// of 30, the logger is flagged for removal after 25 idle seconds.
		if(this.needsTimeUpdate) {
			this.startTime = Time.time;
			this.needsTimeUpdate = false;
		}

		if((Time.time-this.startTime) > (this.aliveTime-5f)) {
			StopCoroutine("SendLog");
			StopCoroutine("SendSession");
			this.needsRemoved = true;
		} else if((Time.time-this.startTime) > this.aliveTime) {
			this.needsRemoved = true;
		} else {
			this.ticks = Time.time-this.startTime;
		}
	}
}
