/*
 * Drives BrainManager end to end against the board reached through BluetoothPlugin, with FrameLoop
 * advancing frames and time while the tests wait on bridge states, board flags and events. Faults
 * come from switches on the plugin and the board (not paired, switched off, silent) flipped
 * between waits. Tests that need control data build the ControlMap before BrainScene.Linked. The
 * Data and Record helpers write an Intel HEX string and the flash image it should produce in the
 * same pass. Every test ends by checking that FrameLoop logged no errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;
using State = Stk500Helpers.ProtocolState;

/// <summary>
/// The brain link's jobs (issue 3), run from BrainManager through BrainBridgeController, BrainBridge
/// and STK500v1 to the board stand-in.
/// </summary>
public class BrainLinkTests : SceneTest
{
	/// <summary>
	/// The board BluetoothPlugin connects to; tests read its flash, sensors and received packets
	/// and flip its Silent switch through it.
	/// </summary>
	static BrainBoard Board { get { return BluetoothPlugin.Board; } }

	[Fact]
	public void ConnectLinksInDetectOnlyMode()
	{
		BrainManager brain = BrainScene.Linked();

		Assert.Equal(BrainManager.FRIENDLY_STATE_CONNECTED, brain.GetFriendlyBridgeState());
		// Linking must not touch flash: address 0 is still unwritten once the link is made.
		Assert.False(Board.IsWritten(0));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ABrainThatIsNotThereIsSearchedForUntilItAnswers()
	{
		// No board paired: the controller keeps asking for paired devices, with no error to show.
		BluetoothPlugin.BoardPaired = false;
		BrainManager brain = BrainScene.Build();
		brain.ReconnectBrain();
		// 1.5 s of frames with no paired board leaves the bridge in INITIALIZING, shown as
		// searching rather than as an error.
		FrameLoop.RunFor(1.5f);
		Assert.Equal(State.INITIALIZING, brain.GetBridgeState());
		Assert.Equal(BrainManager.FRIENDLY_STATE_SEARCHING, brain.GetFriendlyBridgeState());

		// Paired but switched off: the connection fails, and the next try finds it still pending.
		BluetoothPlugin.BoardPaired = true;
		BluetoothPlugin.BoardOn = false;
		Assert.True(BrainScene.WaitFor(brain, State.ERROR_CONNECT, 3f));
		Assert.Equal(BrainManager.FRIENDLY_STATE_NOT_FOUND, brain.GetFriendlyBridgeState());

		BluetoothPlugin.BoardOn = true;
		// The test makes no call here: the controller's own retries must reach LINKED within 3 s
		// of the board coming on.
		Assert.True(BrainScene.WaitFor(brain, State.LINKED, 3f));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void UploadWritesTheHexIntoFlashAndLinksAgain()
	{
		BrainManager brain = BrainScene.Linked();
		// Starts as erased flash, all 0xFF; Data writes each uploaded byte into it, so it ends as
		// the exact image the board should hold.
		byte[] expected = Blank();
		// 300 bytes from 0, then 20 bytes at segment 0x100 offset 0x10 (0x1010), records not always on lines of their own.
		StringBuilder hex = new StringBuilder(Data(expected, 0, 0, 300, "\r\n"));
		// Record(0, 2, {0x01, 0x00}) gives :020000020100FB (sum 2 + 2 + 1 = 5, checksum 0x100 - 5
		// = 0xFB). Segment 0x100 times 16 is base 0x1000, and offset 0x10 puts the 20 bytes at
		// 0x1010; Record(0, 1, empty) is the end record :00000001FF.
		hex.Append(Record(0, 2, new byte[] { 0x01, 0x00 })).Append(Data(expected, 0x1000, 0x10, 20, "")).Append(Record(0, 1, new byte[0]));
		int progressCalls = 0, completeCalls = 0;
		brain.OnUploadProgress += delegate { progressCalls++; };
		brain.OnUploadComplete += delegate { completeCalls++; };

		brain.UploadHex(hex.ToString());

		// Completion must be reported exactly once with the bridge back in LINKED; the whole flash
		// is compared afterwards, so every byte outside the two ranges must still be 0xFF.
		Assert.True(FrameLoop.RunUntil(delegate { return completeCalls == 1 && brain.GetBridgeState() == State.LINKED; }, 5f));
		Assert.True(progressCalls > 0);
		Assert.Equal(expected, Board.ReadFlash(0, BrainBoard.FlashSize));
		Assert.Equal(BrainManager.FRIENDLY_STATE_CONNECTED, brain.GetFriendlyBridgeState());
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void AMalformedHexWritesNothingAndTheLinkComesBack()
	{
		BrainManager brain = BrainScene.Linked();
		byte[] unused = Blank();
		// The second record's bytes sum to 0x4E, so its checksum B0 does not match the B2 that
		// Record would compute.
		string badChecksum = Data(unused, 0, 0, 32, "\n") + ":0400400001020304B0\n:00000001FF";
		string overBootloader = Data(unused, 0, 0x7DF8, 16, "\n") + ":00000001FF";

		int parseErrors = 0;
		// Counts each ERROR_PARSE_HEX the controller reports; the loop needs the count to rise
		// once per upload.
		BrainScene.Controller.statusUpdateDelegate += delegate(State state) { parseErrors += state == State.ERROR_PARSE_HEX ? 1 : 0; };

		// Two failed uploads in a row: each one is passed on (issue 9, item 6).
		foreach (string hex in new string[] { badChecksum, overBootloader })
		{
			brain.UploadHex(hex);
			// Read after UploadHex returns, so the parse error has to be reported on a later frame
			// for the wait to pass.
			int before = parseErrors;
			Assert.True(FrameLoop.RunUntil(delegate { return parseErrors > before; }, 3f));
			Assert.Equal(BrainManager.FRIENDLY_STATE_NOT_FOUND, brain.GetFriendlyBridgeState());
		}
		// Neither rejected upload changed a single byte of flash.
		Assert.Equal(Blank(), Board.ReadFlash(0, BrainBoard.FlashSize));

		// The controller reconnects by itself, and BrainManager sends packets again.
		Assert.True(BrainScene.WaitFor(brain, State.LINKED, 3f));
		brain.StartProgram();
		Assert.True(FrameLoop.RunUntil(delegate { return Board.Running; }, 1f));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ABoardThatStopsAnsweringMidUploadEndsInErrorWrite()
	{
		BrainManager brain = BrainScene.Linked();
		byte[] image = Blank();
		// 4096 bytes make 256 records, a long enough upload for the board to be switched off while
		// WRITING is still under way.
		string hex = Data(image, 0, 0, 4096, "\n") + ":00000001FF";

		brain.UploadHex(hex);
		Assert.True(BrainScene.WaitFor(brain, State.WRITING, 3f));
		BluetoothPlugin.BoardOn = false;

		Assert.True(BrainScene.WaitFor(brain, State.ERROR_WRITE, 3f));
		Assert.Equal(BrainManager.FRIENDLY_STATE_NOT_FOUND, brain.GetFriendlyBridgeState());
		// The last byte of the image never reached flash.
		Assert.False(Board.IsWritten(4095));
		BluetoothPlugin.BoardOn = true;
		Assert.True(BrainScene.WaitFor(brain, State.LINKED, 3f));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void StartAndStopReachTheBoardAndRunningFollowsIt()
	{
		BrainManager brain = BrainScene.Linked();
		int changes = 0;
		brain.OnRunningChange += delegate { changes++; };

		brain.StartProgram();
		Assert.True(FrameLoop.RunUntil(delegate { return Board.Running && brain.programIsRunning; }, 1f));
		Assert.True(changes > 0);

		changes = 0;
		brain.StopProgram();
		Assert.True(FrameLoop.RunUntil(delegate { return !Board.Running; }, 1f));
		// A further 0.2 s lets the stopped board report back before programIsRunning is checked.
		FrameLoop.RunFor(0.2f);
		Assert.False(brain.programIsRunning);
		Assert.True(changes > 0);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SensorValuesAndTypesFollowTheBoard()
	{
		BrainManager brain = BrainScene.Linked();
		for (int i = 0; i < 8; i++)
		{
			// Values run from 1023 down to 113 in steps of 130; types cycle 0, 1, 2, 3 twice.
			Board.SetSensorValue(i, 1023 - i * 130);
			Board.SetSensorType(i, i % 4);
		}

		// Passes only once all eight slots show both the value and the type, cast to SensorType,
		// that the board was given.
		Assert.True(FrameLoop.RunUntil(delegate
		{
			for (int i = 0; i < 8; i++)
				if (brain.GetSensorValue(i) != 1023 - i * 130 || brain.brainSensorTypes[i] != (SensorType)(i % 4))
					return false;
			return true;
		}, 2f));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SensorTypesAndControlDataReachTheBoard()
	{
		// GPS entries go out every gpsReportRate (1 s): the wait below fails if they don't (issue 9, item 5).
		ControlsMap(Control(3, 700, 0), Control(4, -500, 0), Control(5, 4512345, 1), Control(6, -7312345, 1));
		BrainManager brain = BrainScene.Linked();
		SensorType[] types = { SensorType.Analog, SensorType.LED, SensorType.Ultrasonic, 0, 0, 0, 0, SensorType.Analog };

		brain.UpdateCortexSensorTypes(types);

		Assert.True(FrameLoop.RunUntil(delegate { return Board.GpsValues.Count == 2; }, 2f));
		// Analog, LED and Ultrasonic arrive as bytes 1, 2 and 3, the zero slots as 0, in slot
		// order.
		Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0, 0, 1 }, Board.ReceivedSensorTypes);
		Assert.Equal(new Dictionary<int, int> { { 3, 700 }, { 4, -500 } }, Board.VirtualSensorValues);
		// GPS integers arrive divided by 100000: 4512345 becomes 45.12345 and -7312345 becomes
		// -73.12345.
		Assert.Equal(new Dictionary<int, float> { { 5, 45.12345f }, { 6, -73.12345f } }, Board.GpsValues);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void EightControlsGoOutInTwoPacketsSpacedApart()
	{
		ControlData[] controls = new ControlData[8];
		for (int i = 0; i < 8; i++)
			controls[i] = Control(i + 1, i * 100 - 300, 0);
		ControlsMap(controls);
		BrainManager brain = BrainScene.Linked();
		FrameLoop.RunFor(0.3f); // packets queued while linking arrive together
		List<float> arrivals = new List<float>();
		int seen = Board.PacketsReceived;

		FrameLoop.RunUntil(delegate
		{
			// Adds the frame time once for each packet the board received since the last check.
			for (; seen < Board.PacketsReceived; seen++)
				arrivals.Add(Time.time);
			return arrivals.Count >= 6;
		}, 2f);

		// All eight entries arrive, each under its own index.
		Assert.Equal(8, Board.VirtualSensorValues.Count);
		for (int i = 0; i < 8; i++)
			Assert.Equal(i * 100 - 300, Board.VirtualSensorValues[i + 1]);
		// sendPackets keeps 50 ms between packets (issue 9, item 4).
		for (int i = 1; i < arrivals.Count; i++)
			Assert.True(arrivals[i] - arrivals[i - 1] > 0.035f, "packets " + (arrivals[i] - arrivals[i - 1]) + " s apart");
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ASilentBoardMissesAHeartbeatAndDisconnectStaysDisconnected()
	{
		BrainManager brain = BrainScene.Linked();
		// Shortened to 1 s so the miss shows quickly: still LINKED at 0.8 s and MISSED_HEARTBEAT
		// by 1.8 s.
		BrainScene.Controller.heartbeatDetectionInterval = 1f;

		Board.Silent = true;
		FrameLoop.RunFor(0.8f);
		Assert.Equal(State.LINKED, brain.GetBridgeState());
		Assert.True(BrainScene.WaitFor(brain, State.MISSED_HEARTBEAT, 1f));
		Assert.Equal(BrainManager.FRIENDLY_STATE_MISSED_HEARTBEAT, brain.GetFriendlyBridgeState());

		Board.Silent = false;
		Assert.True(brain.ReconnectBrain());
		Assert.True(BrainScene.WaitFor(brain, State.LINKED, 3f));
		brain.DisconnectBrain();
		Assert.True(BrainScene.WaitFor(brain, State.DISCONNECTED, 1f));
		// 2.5 s without change shows that an explicit disconnect is not undone by the automatic
		// reconnect seen after errors.
		FrameLoop.RunFor(2.5f);
		Assert.Equal(State.DISCONNECTED, brain.GetBridgeState());
		Assert.Empty(FrameLoop.Errors);
	}

	// ---- scene and data ----

	/// <summary>
	/// The Title scene's TitleUIManager with its ControlMap holding one widget with these entries.
	/// TitleUIManager is disabled: its Start needs the whole Title screen, and BrainManager only reads
	/// its controlMap.
	/// </summary>
	internal static void ControlsMap(params ControlData[] data)
	{
		// The object stays inactive while components are added and the manager is disabled, so
		// activating it gives the disabled TitleUIManager no OnEnable or Start. The prefab array
		// is set before ControlMap first runs on activation.
		GameObject titleObject = new GameObject("TitleUIManager");
		titleObject.SetActive(false);
		TitleUIManager title = titleObject.AddComponent<TitleUIManager>();
		title.enabled = false;
		GameObject mapObject = new GameObject("ControlMap");
		mapObject.transform.parent = titleObject.transform;
		title.controlMap = mapObject.AddComponent<ControlMap>();
		title.controlMap.controlComponentPrefabs = new ControlComponent[0];
		titleObject.SetActive(true);
		ControlComponent widget = new GameObject("Widget").AddComponent<ControlComponent>();
		widget.transform.parent = mapObject.transform;
		widget.controlData = data;
		// The widget is both parented under the map and listed in componentList by hand.
		title.controlMap.componentList.Add(widget);
	}

	internal static ControlData Control(int index, int value, int type)
	{
		ControlData d = new ControlData();
		// Named C plus the index, so index 3 gives C3.
		d.name = "C" + index;
		d.index = index;
		d.value = value;
		d.type = type;
		return d;
	}

	static byte[] Blank()
	{
		byte[] flash = new byte[BrainBoard.FlashSize];
		for (int i = 0; i < flash.Length; i++)
			flash[i] = 0xFF;
		return flash;
	}

	/// <summary>Data records of count bytes at baseAddress + offset, 16 a record; the bytes are also put in image.</summary>
	static string Data(byte[] image, int baseAddress, int offset, int count, string separator)
	{
		StringBuilder hex = new StringBuilder();
		// 300 bytes give 18 full records and a last one of 12. The address field holds only offset
		// + at; baseAddress just places bytes in image, so a segment record must give the board
		// the same base.
		for (int at = 0; at < count; at += 16)
		{
			byte[] data = new byte[Math.Min(16, count - at)];
			for (int i = 0; i < data.Length; i++)
			{
				// Values follow the position within this call, (at + i) * 7 + 1 cut to a byte: 1,
				// 8, 15, ..., and at position 37, 260 wraps to 4.
				data[i] = (byte)((at + i) * 7 + 1);
				// Bytes past the end of flash stay in the hex but are not stored in image.
				if (baseAddress + offset + at + i < image.Length)
					image[baseAddress + offset + at + i] = data[i];
			}
			hex.Append(Record(offset + at, 0, data)).Append(separator);
		}
		return hex.ToString();
	}

	static string Record(int address, int type, byte[] data)
	{
		StringBuilder record = new StringBuilder(":" + data.Length.ToString("X2") + address.ToString("X4") + type.ToString("X2"));
		// The checksum is the low byte of the negated sum of count, address high and low bytes,
		// type and data; for :00000001 the sum is 1, giving FF.
		int sum = data.Length + (address >> 8) + (address & 0xFF) + type;
		foreach (byte b in data)
		{
			record.Append(b.ToString("X2"));
			sum += b;
		}
		return record.Append(((-sum) & 0xFF).ToString("X2")).ToString();
	}
}
