// Stand-in for the brain board at the far end of the Bluetooth link (an Arduino-type board with
// 32 KB of flash; no hardware here). Opening the link resets it into its STK500v1 bootloader,
// which computes its replies from the commands it gets and writes PROG_PAGE data into the flash
// image. LEAVE_PROGMODE, or a second without a byte, starts the "sketch": it sends its sensor
// packet every 50 ms (every tenth one carries its sensor types instead) and obeys the app's
// packets, recording what they said. It runs on real time on a timer thread; its output goes to
// the plugin's callback, which delivers it on the main thread.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

public class BrainBoard
{
	public const int FlashSize = 32768;
	const int PacketMilliseconds = 50;
	const int BootloaderMilliseconds = 1000;

	readonly object sync = new object();
	readonly Action<byte[]> send;
	readonly Stopwatch clock = Stopwatch.StartNew();
	readonly Timer timer;

	bool linkUp, inBootloader;
	long lastByteTime, lastPacketTime;
	int packetsSent, wordAddress;
	List<byte> command = new List<byte>(); // bootloader: the command being received
	byte[] window = new byte[20];          // sketch: the last 20 bytes received

	byte[] flash = new byte[FlashSize];
	bool[] written = new bool[FlashSize];
	int[] sensorValues = new int[8];
	byte[] sensorTypes = new byte[8];
	byte[] receivedSensorTypes = new byte[8];
	Dictionary<int, int> virtualSensors = new Dictionary<int, int>();
	Dictionary<int, float> gps = new Dictionary<int, float>();
	bool silent, running;
	int packetsReceived;

	public BrainBoard(Action<byte[]> send)
	{
		this.send = send;
		Defaults();
		timer = new Timer(Tick, null, 10, 10);
	}

	// ---- test-facing ----

	public void SetSensorValue(int port, int value) { lock (sync) sensorValues[port] = value; }
	public void SetSensorType(int port, int type) { lock (sync) sensorTypes[port] = (byte)type; }
	// While silent the sketch sends nothing (a board that stopped talking).
	public bool Silent { get { lock (sync) return silent; } set { lock (sync) silent = value; } }

	public byte[] ReadFlash(int address, int count)
	{
		lock (sync)
		{
			byte[] copy = new byte[count];
			Array.Copy(flash, address, copy, 0, count);
			return copy;
		}
	}

	public bool IsWritten(int address) { lock (sync) return written[address]; }
	// Program running, as set by start (136) and stop (119) packets.
	public bool Running { get { lock (sync) return running; } }
	public int PacketsReceived { get { lock (sync) return packetsReceived; } }
	// Last value received per virtual sensor index (packet 150).
	public Dictionary<int, int> VirtualSensorValues { get { lock (sync) return new Dictionary<int, int>(virtualSensors); } }
	// Last value received per GPS control index (packet 151).
	public Dictionary<int, float> GpsValues { get { lock (sync) return new Dictionary<int, float>(gps); } }
	// Last sensor types the app sent (packet 153).
	public byte[] ReceivedSensorTypes { get { lock (sync) return (byte[])receivedSensorTypes.Clone(); } }

	// ---- plugin-facing ----

	// A fresh board: blank flash, nothing set or received.
	internal void Defaults()
	{
		lock (sync)
		{
			for (int i = 0; i < FlashSize; i++)
			{
				flash[i] = 0xFF;
				written[i] = false;
			}
			Array.Clear(sensorValues, 0, 8);
			Array.Clear(sensorTypes, 0, 8);
			Array.Clear(receivedSensorTypes, 0, 8);
			virtualSensors.Clear();
			gps.Clear();
			silent = false;
			running = false;
			packetsReceived = 0;
		}
	}

	// The link opened: the reset line pulses and the bootloader starts.
	internal void LinkUp()
	{
		lock (sync)
		{
			linkUp = true;
			inBootloader = true;
			running = false;
			command.Clear();
			lastByteTime = clock.ElapsedMilliseconds;
		}
	}

	internal void LinkDown()
	{
		lock (sync) linkUp = false;
	}

	internal void Receive(byte[] data)
	{
		List<byte> reply = new List<byte>();
		lock (sync)
		{
			foreach (byte b in data)
			{
				if (inBootloader)
					Bootloader(b, reply);
				else
					Sketch(b);
			}
		}
		if (reply.Count > 0)
			send(reply.ToArray());
	}

	// ---- bootloader ----

	void Bootloader(byte b, List<byte> reply)
	{
		lastByteTime = clock.ElapsedMilliseconds;
		command.Add(b);
		int length = CommandLength();
		if (length < 0 ? b != 0x20 : command.Count < length)
			return; // not complete yet
		if (command[command.Count - 1] != 0x20)
			reply.Add(0x15); // NOSYNC: no CRC_EOP where it belongs
		else
			Execute(reply);
		command.Clear();
	}

	// Whole length of the command started, CRC_EOP included; -1 for others (they end at CRC_EOP).
	int CommandLength()
	{
		switch (command[0])
		{
			case 0x30: case 0x50: case 0x51: case 0x75: return 2;
			case 0x55: return 4;
			case 0x64: return command.Count < 3 ? int.MaxValue : 5 + (command[1] << 8 | command[2]);
			default: return -1;
		}
	}

	void Execute(List<byte> reply)
	{
		reply.Add(0x14); // INSYNC
		switch (command[0])
		{
			case 0x75: // READ_SIGN: ATmega328P
				reply.AddRange(new byte[] { 0x1E, 0x95, 0x0F });
				break;
			case 0x55: // LOAD_ADDRESS, a word address, low byte first
				wordAddress = command[1] | command[2] << 8;
				break;
			case 0x64: // PROG_PAGE
				if (command[3] == 'F')
				{
					for (int i = 4, at = wordAddress * 2; i < command.Count - 1 && at < FlashSize; i++, at++)
					{
						flash[at] = command[i];
						written[at] = true;
					}
				}
				break;
			case 0x51: // LEAVE_PROGMODE
				StartSketch();
				break;
		}
		reply.Add(0x10); // OK
	}

	void StartSketch()
	{
		inBootloader = false;
		running = false;
		packetsSent = 0;
		lastPacketTime = clock.ElapsedMilliseconds;
		Array.Clear(window, 0, 20);
	}

	// ---- sketch ----

	// Packets are found as the app finds them: bytes 18 and 19 of the last 20 both hold the type.
	void Sketch(byte b)
	{
		Array.Copy(window, 1, window, 0, 19);
		window[19] = b;
		if (window[18] != b)
			return;
		switch (b)
		{
			case 136:
				running = true;
				break;
			case 119:
				running = false;
				break;
			case 153:
				Array.Copy(window, receivedSensorTypes, 8);
				break;
			case 150: // up to 6 x [index + 1, (value + 1023) >> 8, (value + 1023) & 255]
				for (int i = 0; i < 18; i += 3)
					if (window[i] != 0xFF)
						virtualSensors[window[i] - 1] = (window[i + 1] << 8 | window[i + 2]) - 1023;
				break;
			case 151: // up to 3 x [index, float little-endian]
				for (int i = 0; i < 15; i += 5)
					if (window[i] != 0xFF)
						gps[window[i]] = BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(window, i + 1, 4));
				break;
			default:
				return;
		}
		packetsReceived++;
		Array.Clear(window, 0, 20);
	}

	void Tick(object state)
	{
		byte[] packet;
		lock (sync)
		{
			long now = clock.ElapsedMilliseconds;
			if (!linkUp)
				return;
			if (inBootloader)
			{
				if (now - lastByteTime >= BootloaderMilliseconds)
					StartSketch();
				return;
			}
			if (silent || now - lastPacketTime < PacketMilliseconds)
				return;
			lastPacketTime = now;
			packet = new byte[20];
			byte type;
			if (packetsSent++ % 10 == 0)
			{
				Array.Copy(sensorTypes, packet, 8);
				type = 152;
			}
			else
			{
				for (int i = 0; i < 8; i++)
				{
					packet[i * 2] = (byte)(sensorValues[i] >> 8);
					packet[i * 2 + 1] = (byte)sensorValues[i];
				}
				type = running ? (byte)85 : (byte)84;
			}
			packet[18] = type;
			packet[19] = type;
		}
		send(packet);
	}
}
