/*
 * Connects the app to an external board called the Brain through a BrainBridgeController built
 * from a prefab, and handles compiling, uploading and live data. Sketches are compiled by posting
 * them to a server, and the resulting hex text is handed to the bridge for upload. Each frame,
 * Update samples the device's accelerometer, microphone, compass and GPS, and every 0.1 s averages
 * them into scaled integers that are packed into 20-byte packets. Those packets wait in a queue
 * and are written to the bridge's output stream at most one per 50 ms. Incoming bytes are read
 * into a sliding 20-byte window that yields the board's sensor values, sensor types and run state.
 * Awake sets the singleton and arrays, and Start must reach SetupBrain before Update uses the
 * streams; bridge status callbacks drive the friendly status text.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class BrainManager : MonoBehaviour
{
				/// <summary>
				/// Status texts that statusLogger picks from the bridge protocol state and posts to
				/// the status tray only when the text changes.
				/// </summary>
				public const string FRIENDLY_STATE_WRITING = "Writing To Brain";
				public const string FRIENDLY_STATE_CONNECTED = "Connected To Brain";
				public const string FRIENDLY_STATE_NOT_FOUND = "Brain Not Found";
				public const string FRIENDLY_STATE_PREPARING = "Preparing For Upload";
				public const string FRIENDLY_STATE_SEARCHING = "Searching For Brain";
				public const string FRIENDLY_STATE_MISSED_HEARTBEAT = "Check Connections, Compile";

				public static bool useDevCompiler = false;
				public static string compileServerURL = null; // when set, used instead of the addresses below
				/// <summary>
				/// Uses compileServerURL whenever it is non-null; otherwise useDevCompiler chooses
				/// between the two built-in addresses.
				/// </summary>
				public static string serverURL 
				{
								get 
								{
												return compileServerURL != null ? compileServerURL : useDevCompiler ? "http://dev-compiler.example:5000" : "http://203.0.113.10:5000";
								}
				}
				public static string compileURL
				{
								get
								{
												return serverURL + "/compile";
								}
				}

				/// <summary>
				/// Scale limit for sensor values: accelerometer readings span -1023..1023, and
				/// outgoing values are offset by this amount so they fit an unsigned 0..2046 range.
				/// </summary>
				public const int MaxSensorValue = 1023;

				/// <summary>
				/// Every outgoing packet is 20 bytes long, and its type marker is written twice,
				/// into bytes 18 and 19.
				/// </summary>
				private const byte VirtualSensorsPacketDelimiter = 150;
				private const byte VirtualSensorsGPSPacketDelimiter = 151;
				private const byte StopPacketDelimiter = 119;
				private const byte StartPacketDelimiter = 136;
				private const byte CortexSensorTypesPacketDelimiter = 153;
				
				// Prefabs
				public BrainBridgeController brainControllerPrefab;
				
				/// <summary>
				/// Set in Awake; the Instance getter falls back to a scene search if it is still
				/// null.
				/// </summary>
				private static BrainManager _instance;

				private StatusTray statusTray;
				/// <summary>
				/// Both streams come from the bridge controller in SetupBrain; Update reads and
				/// writes them every frame, so SetupBrain must run before the first Update.
				/// </summary>
				private CircularStream inputStream;
				private CircularStream outputStream;
				/// <summary>
				/// Time of the last packet write, used by sendPackets to keep writes at least 0.05
				/// s apart.
				/// </summary>
				private float lastSentTime;
				private float uploadProgress;
				private int bytesRead;
				/// <summary>
				/// Eight 16-bit values decoded from the most recent incoming packet that ended in a
				/// run-state marker.
				/// </summary>
				private int[] sensorData = new int[8];
				/// <summary>
				/// Sliding window holding the last 20 bytes received; readPackets writes each new
				/// byte at index 19 and then shifts the window left.
				/// </summary>
				private byte[] inPacket = new byte[20];
				/// <summary>
				/// Holds 20-byte arrays waiting to be sent; it is cleared on every frame while
				/// uploading and also whenever a start or stop packet is queued.
				/// </summary>
				private Queue packetQueue = new Queue();

				private TitleUIManager titleManager;
				private BrainBridgeController brainBridgeController;
				private bool isUploading;

				private string _compiledHex;

				/// <summary>
				/// Virtual sensor values are averaged and sent every 0.1 s, while GPS packets are
				/// sent at most once per second.
				/// </summary>
				private float sensorSampleTime = 0.1f;
				private float timeSinceVirtualSampleReport = 0;
                private float timeSinceGPSReport = 0;
                private float gpsReportRate = 1f;
				
				/// <summary>
				/// Accelerometer readings gathered once per frame since the last sample; they are
				/// averaged and then discarded every 0.1 s.
				/// </summary>
				private List<Vector3> pastAccelerations = new List<Vector3>();
				
				private Vector3 _averageAcceleration = Vector3.zero;
				private int _accelerometerX = 0;
				private int _accelerometerY = 0;
				private bool _accelerometerAvailable = false;

				private AudioClip microphoneStream;
				/// <summary>
				/// Peak microphone amplitude, from 0 to 1, seen since the last sample.
				/// </summary>
				private float microphoneStoredLevel = 0;
				private int _microphoneLevel = 0;
				private bool _microphoneAvailable = false;

				/// <summary>
				/// Compass headings in degrees, from 0 to 360, gathered once per frame between
				/// samples.
				/// </summary>
				private List<float> compassStoredHeadings = new List<float>();
				private float averageHeading = 0;
				private int _compassAverageHeading = 0;
				private bool _compassAvailable = false;

				private float _gpsLatitude = 0;
				private float _gpsLongitude = 0;
				private bool _gpsAvailable = false;
				
				private bool _brightnessAvailable = false;

				[HideInInspector]
				private bool _programIsRunning = false;
				[HideInInspector]
				public SensorType[] brainSensorTypes;
				[HideInInspector]
				public SensorType[] cortexSensorTypes;

				public delegate void Callback();
				public Callback OnCompileSuccess { get; set; } 
				public delegate void CallbackWithString(string s);
				public CallbackWithString OnCompileFail { get; set; }
				public Callback OnUploadProgress { get; set; }
				public Callback OnUploadComplete { get; set; }
				public delegate void MessageCallback(string message);
				public MessageCallback OnMessage { get; set; }

				private string errorText = string.Empty;

				private Stk500Helpers.ProtocolState bridgeState;
				private string friendlyBridgeState;

				/// <summary>
				/// Set by DisconnectBrain and by a missed heartbeat; while it is true, the
				/// disconnect states show the searching text instead of the preparing text.
				/// </summary>
				public bool manualDisconnect = false;
				public string selectedBLEDeviceName;
				public string selectedBLEDeviceID;
				public Dictionary<string, string> foundBLEDevices = new Dictionary<string, string>(); // keyed UUID, values device name

				/// <summary>
				/// Returns the instance set in Awake, or searches the scene when accessed before
				/// Awake has run.
				/// </summary>
				public static BrainManager Instance 
				{
								get 
								{
												if (_instance == null)
												{
																_instance = FindObjectOfType<BrainManager>();
												}
												return _instance;
								}
				}

				public string compiledHex
				{
								get
								{
												return _compiledHex;
								}
								set
								{
												_compiledHex = value;
								}
				}

				public int accelerometerX
				{
								get
								{
												return _accelerometerX;
								}
				}
				public int accelerometerY
				{
								get
								{
												return _accelerometerY;
								}
				}
				public bool accelerometerAvailable
				{
								get
								{
												return _accelerometerAvailable;
								}
				}
				public int microphoneLevel
				{
								get
								{
												return _microphoneLevel;
								}
				}
				public bool microphoneAvailable
				{
								get
								{
												return _microphoneAvailable;
								}
				}
				public int compassHeading
				{
								get
								{
												return _compassAverageHeading;
								}
				}
				public bool compassAvailable
				{
								get
								{
												return _compassAvailable;
								}
				}
				/// <summary>
				/// Degrees scaled by 100000 and rounded, so 51.5 becomes 5150000;
				/// QueueVirtualSensorsPackets divides by the same factor.
				/// </summary>
				public int gpsLatitude
				{
								get
								{
                        return Mathf.RoundToInt(_gpsLatitude * 100000);
								}
				}
				public int gpsLongitude
				{
								get
								{
                        return Mathf.RoundToInt(_gpsLongitude * 100000);
								}
				}
				public bool gpsAvailable
				{
								get
								{
												return _gpsAvailable;
								}
				}
				/// <summary>
				/// Derived from seconds since startup rather than from any sensor: 2050.4 s rounds
				/// to 2050, and 2050 % 1023 gives 4.
				/// </summary>
				public int lightBrightness
				{
								get
								{
                return Mathf.RoundToInt(Time.realtimeSinceStartup) % MaxSensorValue;
								}
				}
				public bool brightnessAvailable
				{
								get
								{
												return _brightnessAvailable;
								}
				}
				/// <summary>
				/// The setter fires OnRunningChange only when the value actually changes, so
				/// repeated reports of the same state from readPackets stay silent.
				/// </summary>
				public bool programIsRunning
				{
								get
								{
												return _programIsRunning;
								}
								set
								{
												if (_programIsRunning != value)
												{
																_programIsRunning = value;
																if (OnRunningChange != null)
																{
																				OnRunningChange();
																}
												}
								}
				}

				public delegate void RunningChangeCallback();
				public RunningChangeCallback OnRunningChange { get; set; }

				/// <summary>
				/// Resets all sensor accumulators and allocates the two sensor-type arrays, because
				/// readPackets and UpdateCortexSensorTypes index them from 0 to 7.
				/// </summary>
				private void Awake()
				{
								_instance = this;

								brainSensorTypes = new SensorType[8];
								cortexSensorTypes = new SensorType[8];

								titleManager = FindObjectOfType<TitleUIManager>();
								statusTray = FindObjectOfType<StatusTray>();

								pastAccelerations = new List<Vector3>();
								_averageAcceleration = Vector3.zero;
								_accelerometerX = 0;
								_accelerometerY = 0;

								microphoneStoredLevel = 0;
								_microphoneLevel = 0;

                _gpsLatitude = 0;
                _gpsLongitude = 0;

								compassStoredHeadings = new List<float>();
								_compassAverageHeading = 0;

                _brightnessAvailable = false;
						}

				/// <summary>
				/// Starts the hardware inputs and then the bridge; SetupBrain comes last so the
				/// streams exist before Update begins sending and reading.
				/// </summary>
				private void Start() 
				{
								lastSentTime = Time.time;

								// Microphone
								_microphoneAvailable = Microphone.devices.Length > 0;
								
								// if the device is not in at least a dummy context, turn it on
								if (_microphoneAvailable)
								{
									// Ends any recording already running on the default device, so
									// the looping clip below starts fresh.
									if (Microphone.IsRecording(null))
									{
											Microphone.End(null);
									}
									
									// Records into a looping one-second clip at 44100 Hz, which
									// GetMicrophoneLevel reads from behind the write position.
									if(!Microphone.IsRecording(null))
									{
											// Start asynchronous microphone stream
											microphoneStream = Microphone.Start(null, true, 1, 44100);
									}
								}

								// Compass
                Input.location.Start();
								// Location services feed the GPS values, and enabling the compass
								// makes magneticHeading readable in UpdateVirtualSensorValues.
								Input.compass.enabled = true;

								SetupBrain();
				}
				
				/// <summary>
				/// Runs sensors first, since they may queue packets, then upload progress, then
				/// sends at most one queued packet and reads incoming bytes.
				/// </summary>
				private void Update()
				{
            UpdateVirtualSensorValues();
								
            if (isUploading)
            {
                // Make sure our packet queue is empty
                packetQueue.Clear();

                // The bridge reports progress in percent; callbacks fire only between 1% and 100%,
                // and reaching 1.0 ends the upload exactly once.
                uploadProgress = brainBridgeController.getProgress() / 100f;
                
                if (uploadProgress > 0.01f && uploadProgress < 1.0f)
                {
                    if (OnUploadProgress != null)
                    {
                        OnUploadProgress();
                    }
                }
                else if (uploadProgress >= 1.0f)
                {
                    isUploading = false;
                    if (OnUploadComplete != null)
                    {
                        OnUploadComplete();
                    }
                }
            }

				    sendPackets();
				    readPackets();
				}

				/// <summary>
				/// Compares the first eight entries, so types needs at least eight. On the first
				/// difference, or when force is set, it stores the given array itself and queues a
				/// single packet.
				/// </summary>
				public void UpdateCortexSensorTypes(SensorType[] types, bool force = false)
				{
								for ( int i = 0; i < 8; ++i )
								{
												if ( cortexSensorTypes[i] != types[i] || force )
												{
																cortexSensorTypes = types;
																QueueCortexSensorTypesPacket();
																break;
												}
								}
				}

				/// <summary>
				/// Adds one reading per frame to each accumulator, and once more than 0.1 s has
				/// passed converts the gathered readings into the scaled integer values and queues
				/// packets.
				/// </summary>
				private void UpdateVirtualSensorValues()
				{
								timeSinceVirtualSampleReport += Time.deltaTime;
								timeSinceGPSReport += Time.deltaTime;
								if ( timeSinceVirtualSampleReport > sensorSampleTime )
								{
												timeSinceVirtualSampleReport = 0;

												// process accelerometer data
												int numReadings = pastAccelerations.Count;
												_averageAcceleration = Vector3.zero;
												_accelerometerX = 0;
												_accelerometerY = 0;
												foreach ( Vector3 reading in pastAccelerations )
												{
																_averageAcceleration += reading;
												}
						
												// Averages the frame readings; for example, an
												// average x of 0.3 is doubled to 0.6 below, then
												// scaled to 613.8 and truncated to 613.
												_averageAcceleration = _averageAcceleration / numReadings;

												float clampedAccelerationX = Mathf.Clamp( _averageAcceleration.x * 2, -1.0f, 1.0f );
												float clampedAccelerationY = Mathf.Clamp( _averageAcceleration.y * 2, -1.0f, 1.0f );

												_accelerometerX = (int)Mathf.Clamp( clampedAccelerationX * MaxSensorValue, -MaxSensorValue, MaxSensorValue );
												_accelerometerY = (int)Mathf.Clamp( clampedAccelerationY * MaxSensorValue, -MaxSensorValue, MaxSensorValue );

												pastAccelerations = new List<Vector3>();

												// process microphone level
												_microphoneLevel = (int)Mathf.Clamp( microphoneStoredLevel * MaxSensorValue, 0, MaxSensorValue );
												microphoneStoredLevel = 0.0f;

												// process magnetic heading (0 is true north); the headings are averaged as
												// directions, so readings either side of north average to north
												double headingX = 0.0;
												// Summing unit vectors makes headings of 350 and 10
												// give an x sum near 1.97 and a y sum of 0, so atan2
												// returns 0, which is north.
												double headingY = 0.0;
												foreach( float heading in compassStoredHeadings )
												{
																headingX += Math.Cos( heading * Math.PI / 180 );
																headingY += Math.Sin( heading * Math.PI / 180 );
												}
												averageHeading = (float)( Math.Atan2( headingY, headingX ) * 180 / Math.PI );
												// Atan2 returns values from -180 to 180, so -90 is
												// turned into 270.
												if ( averageHeading < 0 )
												{
																averageHeading += 360;
												}
												_compassAverageHeading = (int)Mathf.Clamp( averageHeading, 0, 360 );

												compassStoredHeadings = new List<float>();
												
												// GPS position
												_gpsAvailable = (Input.location.status == LocationServiceStatus.Running);
												if ( _gpsAvailable )
												{
																_gpsLatitude = Input.location.lastData.latitude;
																_gpsLongitude = Input.location.lastData.longitude;
												}
												
												// Queued after every value above has been refreshed,
												// so the packets carry this sample's numbers.
												QueueVirtualSensorsPackets();
								}

								// Collected after the interval check, so this frame's reading
								// belongs to the next window.
								_accelerometerAvailable = SystemInfo.supportsAccelerometer;
								pastAccelerations.Add(Input.acceleration);

								float clampedMicrophone = GetMicrophoneLevel();
								// Keeps only the highest level seen during the window.
								if (clampedMicrophone > microphoneStoredLevel)
								{
												microphoneStoredLevel = clampedMicrophone;
								}

								// compute the magnetic heading
								_compassAvailable = Input.compass.enabled;
								float magDregrees = Input.compass.magneticHeading;
								// Keeps stored headings in the 0..360 range that the averaging
								// above expects.
								if ( magDregrees < 0 )
								{
												magDregrees += 360;
								}
								compassStoredHeadings.Add(magDregrees);
						}

				/// <summary>
				/// Queues a stop packet ahead of anything else, then clears the flag, which fires
				/// OnRunningChange.
				/// </summary>
				public void StopProgram()
				{
								if ( programIsRunning )
								{
												QueueStopPacket();
												programIsRunning = false;
								}
				}
				
				/// <summary>
				/// Queues a start packet and notifies listeners; programIsRunning itself becomes
				/// true only when readPackets sees a running marker from the board.
				/// </summary>
				public void StartProgram()
				{
								if ( !programIsRunning )
								{
												QueueStartPacket();
            if(OnRunningChange != null)
              OnRunningChange();
								}
				}

				/// <summary>
				/// Packet layout: bytes 0-7 hold the low byte of each cortex sensor type, bytes
				/// 8-17 stay zero, and bytes 18-19 hold the marker.
				/// </summary>
				private void QueueCortexSensorTypesPacket()
				{
								String debugText = "QueueCortexSensorTypesPacket : ";

								// pack the port actual values into the packet
								int packetLength = 20;
                byte[] packet = new byte[packetLength];
								
								for ( int i = 0; i < 8; ++i )
								{
												packet[i] = (byte)((int)cortexSensorTypes[i] & 0xFF);
												debugText += packet[i] + " | ";
								}
                
								// lock off remaining bytes
                packet[18] = CortexSensorTypesPacketDelimiter;
								packet[19] = CortexSensorTypesPacketDelimiter;

								packetQueue.Enqueue( packet );
				}

				/// <summary>
				/// Clearing the queue first makes the stop packet the very next one sent; every
				/// byte except the marker is set to 0xFF.
				/// </summary>
				private void QueueStopPacket()
				{
                packetQueue.Clear();
								
								int packetLength = 20;
								byte[] packet = new byte[packetLength];
								for ( int i = 0; i < packetLength; ++i )
								{
												packet[i] = 0xFF;
								}
								packet[18] = StopPacketDelimiter;
								packet[19] = StopPacketDelimiter;

								packetQueue.Enqueue( packet );
				}
       
				/// <summary>
				/// Same layout as the stop packet but with the start marker; it also discards all
				/// pending packets.
				/// </summary>
				private void QueueStartPacket()
				{
								packetQueue.Clear();
								
								int packetLength = 20;
								byte[] packet = new byte[packetLength];
								for ( int i = 0; i < packetLength; ++i )
								{
												packet[i] = 0xFF;
								}
								packet[18] = StartPacketDelimiter;
								packet[19] = StartPacketDelimiter;
								
								packetQueue.Enqueue( packet );
				}

				/// <summary>
				/// Builds packets only when the queue is empty, so samples arriving every 0.1 s
				/// never pile up behind sends throttled to one per 50 ms. Each ordinary control
				/// takes three bytes: index plus one, then the high and low bytes of value plus
				/// 1023. For example, value 500 becomes 1523, sent as 0x05 0xF3. Six controls fill
				/// bytes 0-17, and unused bytes stay 0xFF.
				/// </summary>
				private void QueueVirtualSensorsPackets( )
				{
								// Create simple (0-7) sensor ports
								if ( packetQueue.Count == 0 && titleManager != null && titleManager.controlMap != null )
								{
												ControlData[] activeSensors = titleManager.controlMap.GetControlData();
												List<ControlData> activeGPSList = new List<ControlData>();

												byte[] packet = null;

												int ptr = 0;
												for ( int i = 0, length = activeSensors.Length; i < length; i++ )
												{
																// A full packet (six entries, 18 bytes) is closed
																// and queued before the next control is written into
																// a fresh one.
																if ( ptr == 18 && packet != null )
																{
																				packet[18] = VirtualSensorsPacketDelimiter;
																				packet[19] = VirtualSensorsPacketDelimiter;
																				packetQueue.Enqueue( packet );
																				ptr = 0;
																}
										
																if ( ptr == 0 )
																{
																				int packetLength = 20;
																				packet = new byte[packetLength];
																				for ( int j = 0; j < packetLength; j++ )
																				{
																								// Set all bytes to the "unused" value
																								packet[j] = 0xFF;
																				}
																}
										
																ControlData activeSensor = activeSensors[i];
																// Controls of type 1 are held back and sent as GPS
																// packets below instead of three-byte entries.
																if ( activeSensor.type == 1 )
																{
																				activeGPSList.Add(activeSensor);
																}
																else
																{
																				int unsigned_value = activeSensor.value + MaxSensorValue;
																				packet[ptr++] = (byte)((activeSensor.index + 1 ) & 0xFF);
																				packet[ptr++] = (byte)((unsigned_value >> 8) & 0xFF);
																				packet[ptr++] = (byte)(unsigned_value & 0xFF);
																}
												}
								
												// Send our last packet!
												if (packet != null) { 
																packet[18] = VirtualSensorsPacketDelimiter;
																packet[19] = VirtualSensorsPacketDelimiter;
																packetQueue.Enqueue( packet );
																ptr = 0;
												}
												
												// create GPS data packets
												if (timeSinceGPSReport > gpsReportRate)
												{
																timeSinceGPSReport = 0;
																ptr = 0;
																packet = null;
																foreach ( ControlData activeSensor in activeGPSList )
																{
																				if ( ptr >= 14 && packet != null  )
																				{
																								packet[18] = VirtualSensorsGPSPacketDelimiter;
																								packet[19] = VirtualSensorsGPSPacketDelimiter;
																								packetQueue.Enqueue( packet );
																								ptr = 0;
																				}
																				
																				if ( ptr == 0 )
																				{
																								int packetLength = 20;
																								packet = new byte[packetLength];
																								for ( int j = 0; j < packetLength; j++ )
																								{
																												// Set all bytes to the "unused" value
																												packet[j] = 0xFF;
																								}
																				}
																				
																				FloatBytes latlong = new FloatBytes();
																				// Dividing by 100000 reverses the integer scaling
																				// used by gpsLatitude and gpsLongitude.
																				latlong.Float1 = (activeSensor.value/100000.0f);
																				packet[ptr++] = (byte)(activeSensor.index & 0xFF);
																				packet[ptr++] = latlong.Byte1;
																				packet[ptr++] = latlong.Byte2;
																				packet[ptr++] = latlong.Byte3;
																				packet[ptr++] = latlong.Byte4;
																}
																
																// Send our last packet!
																if (packet != null) { 
																				packet[18] = VirtualSensorsGPSPacketDelimiter;
																				packet[19] = VirtualSensorsGPSPacketDelimiter;
																				packetQueue.Enqueue( packet );
																				ptr = 0;
																}
												}
								}
				}

				/// <summary>
				/// Returns the peak absolute amplitude of the 128 samples just behind the
				/// microphone write position, as the square root of the largest squared sample.
				/// </summary>
				private float GetMicrophoneLevel()
				{
								if (!_microphoneAvailable)
								{
												return 0;
								}

								// This is a little hacky, but this allows us to collect samples as they're available,
								// but only process the max value at a regular interval
								int increment = 128;
								float[] waveData = new float[increment];
								// The one-second clip loops, so the position drops back to 0 every
								// second; until 129 samples exist after a wrap, micPosition is
								// negative and 0 is returned.
								int micPosition = Microphone.GetPosition(null)-(increment+1);
								
								// return early if we don't have enough samples
								if (micPosition < 0)
								{
												return 0;
								}
				
								microphoneStream.GetData(waveData, micPosition);
								float levelMax = 0f;
								for (int i = 0; i < increment; i++) {
												float wavePeak = waveData[i] * waveData[i];
												if (levelMax < wavePeak) {
																levelMax = wavePeak;
												}
								}
								
								return Mathf.Sqrt(levelMax);
				}
				
				/// <summary>
				/// Always compiles through the server coroutine; the outcome arrives through
				/// OnCompileSuccess or OnCompileFail, and progress text arrives through OnMessage.
				/// </summary>
				public void CompileSketch(string sketch, bool local = false)
				{
								if (OnMessage != null) 
								{
												OnMessage("Compiling Sketch");
								}

								StartCoroutine ( CompileOnServer( sketch ) );
				}
				
				/// <summary>
				/// Writes the sketch to Compiler/temp/temp.ino under the data path and runs the
				/// bundled Arduino binary to verify it for an Uno board. It yields once per frame
				/// until the process exits. Exit code 0 loads the built hex into _compiledHex; any
				/// other code reports a failure.
				/// </summary>
				private IEnumerator CompileLocally(string sketch)
				{
		string compilerPath = Application.dataPath + "/Compiler";
		
								// Verify temp path exists
								string tempDirPath = compilerPath + "/temp/";
								if(!Directory.Exists(tempDirPath)) {
												Directory.CreateDirectory(tempDirPath);
								}
								
								string tempBuildDirPath = compilerPath + "/temp/build";
								if(!Directory.Exists(tempBuildDirPath)) {
												Directory.CreateDirectory(tempBuildDirPath);
								}
								
								String tempSketchPath = compilerPath + "/temp/temp.ino";
								File.WriteAllText(tempSketchPath, sketch);
								
								string buildPath = compilerPath + "/temp/build";
								// Mac Specific
								string arduinoPath = compilerPath + "/Arduino.app/Contents/MacOS/JavaApplicationStub";
								string boardArg = "--board arduino:avr:uno";
								string prefArg = "--pref build.path=\"" + buildPath + "\"";
								string verifyArg = "--verify \"" + tempSketchPath + "\"";
								string hexPath = buildPath + "/temp.cpp.hex";
								
								System.Diagnostics.Process p = new System.Diagnostics.Process();
								p.StartInfo.FileName = arduinoPath;
								p.StartInfo.Arguments = boardArg + " " + prefArg + " " + verifyArg;
								p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
								p.Start();
								
								while(!p.HasExited) {
												yield return null;
								}
								
								if(p.ExitCode == 0) {
												_compiledHex = File.ReadAllText(hexPath);
												CompileSuccess("Compiled Successfully!");
								} else {
												CompileFail("error code " + p.ExitCode);
								}
				}
				
				/// <summary>
				/// Posts the sketch as a form field and waits for the reply. A transport error
				/// fails immediately. Otherwise the JSON error field's text is compared with the
				/// quoted word null, and anything else counts as a compile error. On success the
				/// firmware field becomes _compiledHex before the success callbacks run.
				/// </summary>
				private IEnumerator CompileOnServer(string sketch)
				{
				string url = compileURL;
				if (OnMessage != null) 
				{
					OnMessage("Using server: " + url);
				}
				WWWForm form = new WWWForm();
								form.AddField("sketch", sketch);
								WWW www = new WWW(url, form);
								yield return www;
								if (www.error == null)
								{
												SimpleJSON.JSONNode json = SimpleJSON.JSONNode.Parse(www.text);

                if(json["error"].ToString() != "\"null\"")
                {
                  CompileFail("Error Compiling: " + json["error"].ToString());
                }
                else
                {
                  _compiledHex = (string)json["firmware"];
                  CompileSuccess("Compiled Successfully!");
                }
								} else {
												CompileFail("Error connecting to compiler: "+www.error);
								}
				} 
				
				/// <summary>
				/// Posts the message if there is a listener, then fires OnCompileSuccess; a null
				/// message skips only the text.
				/// </summary>
				private void CompileSuccess(string message) 
				{
								if (message != null && OnMessage != null) 
								{
												OnMessage(message);
								}

								if(OnCompileSuccess != null)
								{
												OnCompileSuccess();
								}
				}
				
				/// <summary>
				/// Prefixes the message for OnMessage and passes the unprefixed message to
				/// OnCompileFail.
				/// </summary>
				private void CompileFail(string message)
				{
								if (message != null && OnMessage != null) 
								{
												OnMessage("Compile Failed: " + message);
								}

								if(OnCompileFail != null)
								{
												OnCompileFail(message);
								}
								
				}
				
				/// <summary>
				/// Uploads whatever the last successful compile stored, which may be null if
				/// nothing has compiled yet.
				/// </summary>
				public void UploadHex()
				{
								UploadHex(_compiledHex);
				}
				
				/// <summary>
				/// Setting isUploading makes Update poll the bridge's progress, makes
				/// ReconnectBrain refuse, and changes the friendly texts to preparing.
				/// </summary>
				public void UploadHex(string hexString)
				{
								isUploading = true;
								manualDisconnect = false;
								
								if (OnMessage != null) 
								{
												OnMessage("Uploading to Brain.");
								}
								
								brainBridgeController.LoadDataFromIntelHex(hexString);
				}

				/// <summary>
				/// Reads up to 20 single bytes per frame. Each byte lands at index 19, the last two
				/// bytes are checked as a marker, and the window shifts left, so it always holds
				/// the latest 20 bytes. A frame with no data simply reads nothing.
				/// </summary>
				private void readPackets()
				{
								for (int bytesread = 0; bytesread < 20; bytesread++)
								{
												bytesRead = inputStream.Read (inPacket, 19, 1);
												if (bytesRead == 1)
												{
																if (inPacket[18] == 85 && inPacket[19] == 85)
																{
																				programIsRunning = true;
																}
																if (inPacket[18] == 84 && inPacket[19] == 84)
																{
																				programIsRunning = false;
																}
																// Either run marker carries eight big-endian 16-bit
																// values in bytes 0-15; for example, bytes 0x03 and
																// 0xFF decode to 1023.
																if ((inPacket[18] == 85 && inPacket[19] == 85) || (inPacket[18] == 84 && inPacket[19] == 84))
																{
																				sensorData[0] = (inPacket[0] << 8) ;
																				sensorData[0] = sensorData[0] | inPacket[1];
																
																				sensorData[1] = (inPacket[2] << 8) ;
																				sensorData[1] = sensorData[1] | inPacket[3];
																
																				sensorData[2] = (inPacket[4] << 8) ;
																				sensorData[2] = sensorData[2] | inPacket[5];
																
																				sensorData[3] = (inPacket[6] << 8) ;
																				sensorData[3] = sensorData[3] | inPacket[7];
																
																				sensorData[4] = (inPacket[8] << 8) ;
																				sensorData[4] = sensorData[4] | inPacket[9];
																
																				sensorData[5] = (inPacket[10] << 8) ;
																				sensorData[5] = sensorData[5] | inPacket[11];
																
																				sensorData[6] = (inPacket[12] << 8) ;
																				sensorData[6] = sensorData[6] | inPacket[13];
																				
																				sensorData[7] = (inPacket[14] << 8) ;
																				sensorData[7] = sensorData[7] | inPacket[15];
																}
																
																// A 152 marker carries the board's sensor types, one
																// per byte, in bytes 0-7.
																if (inPacket[18] == 152 && inPacket[19] == 152)
																{
																				for( int i = 0; i < 8; ++i )
																				{
																								brainSensorTypes[i] = (SensorType)inPacket[i];
																				}
																}

																for (int i = 0; i < 19; i++)
																{
																				inPacket[i] = inPacket[i+1];
																}
												}
								}
				}
				/// <summary>
				/// Writes at most one whole 20-byte packet per frame and waits at least 0.05 s
				/// between writes, so no more than about 20 packets go out per second.
				/// </summary>
				private void sendPackets()
				{               
								float currentTime = Time.time;
								if ( packetQueue.Count > 0 && (currentTime - lastSentTime > 0.05f) )
								{
												byte[] outPacket = (byte[])packetQueue.Dequeue();
												outputStream.Write ( outPacket, 0, outPacket.Length );
												lastSentTime = currentTime;
								}
				}
				
				/// <summary>
				/// Reports 0 whenever no upload is in progress, even after one has completed.
				/// </summary>
				public float GetUploadProgress()
				{
								if (isUploading)
								{
												return uploadProgress;
								}
								return 0;
				}

				/// <summary>
				/// Valid indices are 0 to 7, matching the eight values decoded in readPackets.
				/// </summary>
				public int GetSensorValue(int sensorIndex)
				{
								return sensorData[sensorIndex];
				}

				/// <summary>
				/// Creates the bridge controller from the prefab only the first time; later calls
				/// just refresh handlers and streams.
				/// </summary>
				private void SetupBrain()
				{
								// Get references to our bridge communicator
								if ( brainBridgeController == null )
								{
												if ( statusTray != null )
												{
																statusTray.statusMessage.AddStatusText("Creating Bridge Controller");
												}
												GameObject bridge = (GameObject)Instantiate( brainControllerPrefab.gameObject );
												bridge.gameObject.name = "BrainBridgeController";
												brainBridgeController = bridge.GetComponent<BrainBridgeController>();
								}
								if (brainBridgeController != null) 
								{
												// Removing each handler before adding it keeps
												// repeated calls from registering the same callback
												// twice.
												brainBridgeController.statusUpdateDelegate -= this.statusLogger;
												brainBridgeController.statusUpdateDelegate += this.statusLogger;
												brainBridgeController.foundBleDeviceDelegate -= this.foundBleDevice;
												brainBridgeController.foundBleDeviceDelegate += this.foundBleDevice;
								}

								inputStream = brainBridgeController.commInputStream;
								outputStream = brainBridgeController.commOutputStream;
				}
				
				/// <summary>
				/// Marks the disconnect as manual before telling the bridge, so the disconnect
				/// states that follow show the searching text.
				/// </summary>
				public void DisconnectBrain()
				{
								SetupBrain();
								if ( statusTray != null )
								{
												statusTray.statusMessage.AddStatusText("Disconnect Brain");
								}
								manualDisconnect = true;
								brainBridgeController.Disconnect();
				}
				
				/// <summary>
				/// Connects only when no upload is running and the bridge is not already LINKED,
				/// unless force is set. It returns whether Connect was actually called.
				/// </summary>
				public bool ReconnectBrain(bool force = false, bool useRemoteLogger = false)
				{
								SetupBrain();
                brainBridgeController.useDebugLogServer = useRemoteLogger;
								
								if (!isUploading && (force || brainBridgeController.getState() != Stk500Helpers.ProtocolState.LINKED))
								{
												if ( statusTray != null )
												{
																statusTray.statusMessage.AddStatusText("Connect Brain");
												}
												manualDisconnect = false;
												isUploading = false;
												brainBridgeController.Connect();
												
												return true;
								}
								return false;
				}
				
				public Stk500Helpers.ProtocolState GetBridgeState()
				{
								return bridgeState;
				}

				/// <summary>
				/// Returns an empty string, never null, before the first state with a friendly text
				/// has arrived.
				/// </summary>
				public string GetFriendlyBridgeState()
				{
								if ( friendlyBridgeState != null && friendlyBridgeState.Length > 0 )
								{
												return friendlyBridgeState;
								}
								return string.Empty;
				}

				public string GetErrorText()
				{
								return errorText;
				}

				/// <summary>
				/// Called by the bridge controller on every protocol state change. It records the
				/// state, chooses a friendly text, and clears isUploading on each error state.
				/// READING and unknown states leave the text unchanged. The tray gets the text only
				/// when it changes, and any state other than LINKED while a program runs queues a
				/// stop packet.
				/// </summary>
				public void statusLogger ( Stk500Helpers.ProtocolState state ) 
				{                                                                                                               
								string tempFriendlyState = null;
								bridgeState = state;
								switch ( state )
								{
												case Stk500Helpers.ProtocolState.INITIALIZING:	
																tempFriendlyState = isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "Brain bootloader is initializing" );
																}
																break;
												case Stk500Helpers.ProtocolState.READY:           
																tempFriendlyState = isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "Brain bootloader is ready for commands" );
																}
																break;
												case Stk500Helpers.ProtocolState.CONNECTING:
																tempFriendlyState = isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING;
																errorText = string.Empty;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "The Brain is begin reset and the bootloader is looking for SYNC bytes" );
																}
																break;
												case Stk500Helpers.ProtocolState.DISCONNECTED:
																// A manual disconnect always shows searching;
																// otherwise an upload in progress shows preparing.
																tempFriendlyState = manualDisconnect ? FRIENDLY_STATE_SEARCHING : (isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING);
																errorText = string.Empty;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "Brain communication has been lost" );
																}
																break;
												case Stk500Helpers.ProtocolState.READING:
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "Reading bytes from the Brain serial stream" );
																}
																break;
												case Stk500Helpers.ProtocolState.WRITING:
                                tempFriendlyState = FRIENDLY_STATE_WRITING;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "Writing bytes to the Brain serial stream" );
																}
																break;
												case Stk500Helpers.ProtocolState.ERROR_CONNECT:
                                tempFriendlyState = FRIENDLY_STATE_NOT_FOUND;
                                isUploading = false;
                                if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "The Brain did not respond to the reset pulse, no SYNC bytes where returned" );
																}
																break;
												case Stk500Helpers.ProtocolState.ERROR_PARSE_HEX:
                                tempFriendlyState = FRIENDLY_STATE_NOT_FOUND;
                                isUploading = false;
                                if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "There is a problem with the HEX file string" );
																}
																break;
												case Stk500Helpers.ProtocolState.ERROR_READ:
                                tempFriendlyState = FRIENDLY_STATE_NOT_FOUND;
                                isUploading = false;
                                if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "There was a problem reading the serial stream from the Brain" );
																}
																break;
												case Stk500Helpers.ProtocolState.ERROR_WRITE:
                                tempFriendlyState = FRIENDLY_STATE_NOT_FOUND;
                                isUploading = false;
                                if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "There was a problem writing the serial stream to the Brain" );
																}
																break;
												case Stk500Helpers.ProtocolState.FINISHED:
                                tempFriendlyState = isUploading ? FRIENDLY_STATE_CONNECTED : FRIENDLY_STATE_CONNECTED;
                                if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "The Brain upload has finished successfully" );
																}
																break;
												case Stk500Helpers.ProtocolState.LINKED:
																tempFriendlyState = FRIENDLY_STATE_CONNECTED;
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "The Brain has been detected and communication channels are open" );
																}
																break;
												case Stk500Helpers.ProtocolState.TRYING_NEXT_PORT:
                                tempFriendlyState = isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING;
                                if ( brainBridgeController.enableDebugLog )
																{
                                    Debug.Log( "The Brain was not detected on the current serial port, trying the next port now" );
																}
																break;
												case Stk500Helpers.ProtocolState.DISCONNECTING:
																tempFriendlyState = manualDisconnect ? FRIENDLY_STATE_SEARCHING : (isUploading ? FRIENDLY_STATE_PREPARING : FRIENDLY_STATE_SEARCHING);
																if ( brainBridgeController.enableDebugLog )
																{
																				Debug.Log( "The Brain is being disconnected" );
																}
																break;
												case Stk500Helpers.ProtocolState.MISSED_HEARTBEAT:
                                // Treated like a manual disconnect, so later disconnect states
                                // show searching, and the error text is kept for GetErrorText.
                                manualDisconnect = true;
                                tempFriendlyState = FRIENDLY_STATE_MISSED_HEARTBEAT;
                                errorText = "Missed a heartbeat, is there a program loaded?";
                                if ( brainBridgeController.enableDebugLog )
																{
                                    Debug.Log( "The Brain has not communicated in a while, missed an heartbeat" );
																}
																break;
												default: break;
								}
        
        if ( tempFriendlyState != null && tempFriendlyState != friendlyBridgeState )
								{
												friendlyBridgeState = tempFriendlyState;
												if ( statusTray != null )
												{
																statusTray.statusMessage.AddStatusText( friendlyBridgeState );
												}
								}

								if ( _programIsRunning )
								{
												if ( bridgeState != Stk500Helpers.ProtocolState.LINKED )
												{
																StopProgram();
												}
								}
				}

				/// <summary>
				/// Adds each new UUID once and selects the first device found when none has been
				/// chosen yet. The selection dialog is refreshed on every report, including
				/// repeats.
				/// </summary>
				private void foundBleDevice(string deviceName, string uuid)
				{
								// If it is not in the list, add it. Only update if it's a new device
								Debug.Log ( "Found BLE device : " + deviceName + " : " + uuid );
								Debug.Log ( brainBridgeController.bluetoothLowEnergyDeviceName );
								if (!foundBLEDevices.ContainsKey(uuid))
								{
												foundBLEDevices.Add(uuid, deviceName);
												if (selectedBLEDeviceID == null)
												{
																SelectBLEDevice(uuid);
												}
								}
								
								if (statusTray != null)
								{
												statusTray.selectBrainDialog.RefreshList();
								}
				}
				
				/// <summary>
				/// Unknown UUIDs are ignored; a known UUID updates both the stored selection and
				/// the bridge controller's target.
				/// </summary>
				public void SelectBLEDevice(string uuid)
				{
								if (foundBLEDevices.ContainsKey(uuid))
								{
												selectedBLEDeviceID = uuid;
												selectedBLEDeviceName = foundBLEDevices[uuid];
												
												brainBridgeController.bluetoothLowEnergyUUID = uuid;
								}
				}
}
