// Stand-in for the phone's native Bluetooth plugin that BrainBridge calls into (the Android/iOS
// library is not on this machine). Its adapter is always on and, unless a test says otherwise,
// one brain board is paired: BrainBoard, the other stand-in here. Like the native side it answers
// later, on the main thread, by SendMessage to the GameObject it was started with.
using System;
using System.Diagnostics;
using UnityEngine;

public static class BluetoothPlugin
{
	public const string BoardName = "PCS-BT-0001";
	public const string BoardAddress = "00:06:66:00:00:01";
	const int ConnectMilliseconds = 200; // opening a link takes a while on a phone too

	// Test-settable: whether the board is among the paired devices (back to true on FrameLoop.Reset).
	public static bool BoardPaired = true;
	// Test-settable: whether the paired board is switched on (back to true on FrameLoop.Reset). Connecting
	// to a board that is off fails after a while, and a link to it carries nothing either way.
	public static bool BoardOn = true;

	// The board at the other end of the link; tests set and read it directly.
	public static readonly BrainBoard Board = new BrainBoard(FromBoard);

	static string receiver; // name of the GameObject answers go to
	static string linkAddress; // address being connected or connected, null when none
	static bool linkUp;
	static int linkId; // changes with every link change, so a late connect of an old one is dropped

	static BluetoothPlugin()
	{
		FrameLoop.OnReset += Reset;
	}

	static void Reset()
	{
		Board.LinkDown();
		Board.Defaults();
		BoardPaired = true;
		BoardOn = true;
		receiver = null;
		linkAddress = null;
		linkUp = false;
		linkId++;
	}

	public static void Start(string gameObjectName)
	{
		receiver = gameObjectName;
		Answer("BluetoothStatus", "I:Adapter On");
	}

	public static void EnableAdapter()
	{
		Answer("BluetoothStatus", "I:Adapter Enabled");
	}

	public static void GetPairedDevices()
	{
		Answer("FoundPairedDevice", "Devices Found\t" + (BoardPaired ? 1 : 0));
		if (BoardPaired)
			Answer("FoundPairedDevice", BoardName + "\t" + BoardAddress);
	}

	public static void ConnectToDevice(string address)
	{
		if (address == linkAddress)
			return; // already connecting or connected
		if (!BoardPaired || address != BoardAddress)
		{
			Answer("BluetoothStatus", "E:Unable To Connect " + address);
			return;
		}
		linkAddress = address;
		int id = ++linkId;
		Answer("BluetoothStatus", "I:Connecting To Device " + address);
		Stopwatch clock = Stopwatch.StartNew();
		Action opened = null;
		opened = () =>
		{
			if (id != linkId)
				return;
			if (clock.ElapsedMilliseconds < ConnectMilliseconds)
				FrameLoop.Post(opened); // the link opens between frames on the main thread, as the native side answers
			else if (!BoardOn)
			{
				linkAddress = null;
				Send("BluetoothStatus", "E:Unable To Connect " + address);
			}
			else
			{
				linkUp = true;
				Board.LinkUp(); // opening the serial link pulses the board's reset line
				Send("DeviceConnected", BoardName + "\t" + address);
			}
		};
		FrameLoop.Post(opened);
	}

	public static void DisconnectFromDevice(string address)
	{
		if (address != linkAddress)
			return;
		linkAddress = null;
		linkUp = false;
		linkId++;
		Board.LinkDown();
		Answer("DeviceDisconnected", BoardName + "\t" + address);
	}

	public static void SendData(string address, byte[] data)
	{
		if (linkUp && address == linkAddress && BoardOn)
			Board.Receive(data);
	}

	// The native side paces its radio packets with this; this link passes data on at once.
	public static void SetPacketFrequency(int frequency)
	{
	}

	// Called by the board, from any thread.
	static void FromBoard(byte[] data)
	{
		string text = Convert.ToBase64String(data);
		FrameLoop.Post(() =>
		{
			if (linkUp && BoardOn)
				Send("DataReceived", text);
		});
	}

	static void Answer(string handler, string message)
	{
		FrameLoop.Post(() => Send(handler, message));
	}

	static void Send(string handler, string message)
	{
		GameObject target = receiver == null ? null : GameObject.Find(receiver);
		if (target != null)
			target.SendMessage(handler, message);
	}
}
