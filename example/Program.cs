// The start. There are no scenes, so this plays the Unity player's part for the brain side of the
// Title scene: it builds BrainManager with its brainControllerPrefab and runs frames, then, as the
// status tray's compile button does, compiles the sketch on the compile server, uploads the result
// to the brain board stand-in, starts the program, prints the brain's sensor values for a few
// seconds, stops it and exits. It prints every BrainManager message and status text.
//
//   dotnet run --project example -- <sketch file> [compile server URL, default http://127.0.0.1:5055]
//
// The URL goes into BrainManager.compileServerURL; start stubs/Servers on that port first.
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static BrainManager brain;
	static string status = "";

	static int Main(string[] args)
	{
		BrainManager.compileServerURL = args.Length > 1 ? args[1] : "http://127.0.0.1:5055";

		// What the scene holds: BrainManager, and the bridge controller prefab (kept inactive).
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		GameObject bridge = new GameObject("BrainBridgeController");
		bridge.transform.parent = prefabs.transform;
		brain = new GameObject("BrainManager").AddComponent<BrainManager>();
		brain.brainControllerPrefab = bridge.AddComponent<BrainBridgeController>();
		brain.brainControllerPrefab.enableDebugLog = false;

		bool compiled = false, uploaded = false;
		string failed = null;
		brain.OnMessage = message => Console.WriteLine("message: " + message);
		brain.OnCompileSuccess = () => compiled = true;
		brain.OnCompileFail = text => failed = text;
		brain.OnUploadComplete = () => uploaded = true;

		// The board's sensors read something.
		for (int port = 0; port < 8; port++)
			BluetoothPlugin.Board.SetSensorValue(port, 100 * port + 23);

		brain.CompileSketch(File.ReadAllText(args[0]));
		if (!Run(() => compiled || failed != null, 30) || failed != null)
			return 1;

		brain.ReconnectBrain();
		if (!Run(Linked, 20))
			return 1;
		brain.UploadHex();
		if (!Run(() => uploaded, 30) || !Run(Linked, 10))
			return 1;

		brain.StartProgram();
		Run(() => brain.programIsRunning, 5);
		for (int i = 0; i < 6; i++)
		{
			Run(() => false, 0.5f);
			Console.Write("sensors:");
			for (int port = 0; port < 8; port++)
				Console.Write(" " + brain.GetSensorValue(port));
			Console.WriteLine(brain.programIsRunning ? " (running)" : " (stopped)");
		}
		brain.StopProgram();
		Run(() => false, 1);
		Console.WriteLine("program running: " + brain.programIsRunning);
		return 0;
	}

	static bool Linked()
	{
		return brain.GetBridgeState() == Stk500Helpers.ProtocolState.LINKED;
	}

	// Runs frames until done or the time is up, printing the brain's status text when it changes.
	static bool Run(Func<bool> done, float seconds)
	{
		return FrameLoop.RunUntil(() =>
		{
			if (brain.GetFriendlyBridgeState() != status)
			{
				status = brain.GetFriendlyBridgeState();
				Console.WriteLine("status: " + status);
			}
			return done();
		}, seconds);
	}
}
