using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that talk to the compile server and the log server, against stubs/Servers.
/// </summary>
public class ServerTests : SceneTest
{
	/// <summary>
	/// What the Title scene holds for the brain: BrainManager and its brainControllerPrefab, a
	/// BrainBridgeController kept under an inactive holder. (BrainScene may take this over.)
	/// </summary>
	static BrainManager BuildBrain()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject prefab = new GameObject("BrainBridgeController");
		prefab.transform.parent = holder.transform;
		BrainManager brain = new GameObject("BrainManager").AddComponent<BrainManager>();
		brain.brainControllerPrefab = prefab.AddComponent<BrainBridgeController>();
		return brain;
	}

	public override void Dispose()
	{
		BrainManager.compileServerURL = null;
		base.Dispose();
	}

	[Fact]
	public void CompileSketchKeepsTheServersHex()
	{
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			BrainManager brain = BuildBrain();
			List<string> events = new List<string>();
			brain.OnMessage = m => events.Add(m);
			brain.OnCompileSuccess = () => events.Add("success");
			brain.CompileSketch("void setup() {}\nvoid loop() {}");
			Assert.True(RunUntil(() => events.Contains("success"), 10));
			Assert.Equal(":10000000766F69642073657475702829207B7D0A7A\n:0E001000766F6964206C6F6F702829207B7DED\n:00000001FF\n", brain.compiledHex);
			Assert.Equal(new[] { "Compiling Sketch", "Using server: " + server.url + "/compile", "Compiled Successfully!", "success" }, events);
			Assert.Empty(FrameLoop.Errors);
		}
	}

	[Fact]
	public void CompileFailsWithTheServersTextOrWithNoServer()
	{
		BrainManager brain = BuildBrain();
		string failed = null;
		brain.OnCompileFail = s => failed = s;
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			brain.CompileSketch("");
			Assert.True(RunUntil(() => failed != null, 10));
			Assert.Equal("Error Compiling: \"no sketch was sent\"", failed);
		}
		failed = null;
		brain.CompileSketch("void loop() {}");
		Assert.True(RunUntil(() => failed != null, 10));
		Assert.StartsWith("Error connecting to compiler: ", failed);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SessionErrorPostsTheSessionThenItsLog()
	{
		using (CompileServer server = new CompileServer())
		{
			BrainManager brain = BuildBrain();
			brain.brainControllerPrefab.debugLogServerUrl = server.url;
			brain.brainControllerPrefab.heartbeatDetectionInterval = 1f;
			brain.ReconnectBrain(false, true);
			Assert.True(RunUntil(() => brain.GetBridgeState() == Stk500Helpers.ProtocolState.LINKED, 10));
			BluetoothPlugin.Board.Silent = true; // the board stops talking: a missed heartbeat
			Assert.True(RunUntil(() => server.Output.Contains("log: data="), 10));
			string output = server.Output;
			string session = Regex.Match(output, "session: session=(\\S+)").Groups[1].Value;
			Assert.True(output.IndexOf("session: session=") < output.IndexOf("log: data="));
			Assert.Contains("\"session\":\"" + session + "\"", output.Substring(output.IndexOf("log: data=")));
			Assert.Contains("Missed A HeartBeat", output);
			Assert.Empty(FrameLoop.Errors);
		}
	}

	[Fact]
	public void CheckInternetFollowsTheServer()
	{
		GameObject ui = new GameObject("ULSUIManager");
		ui.SetActive(false);
		ui.AddComponent<ULSUIManager>().dialog = new GameObject("Dialog").transform;
		ui.SetActive(true);
		ULSUIManager.isOnline = false;
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			ULSUIManager.ULSManager.StartCoroutine(ULSUIManager.ULSManager.CheckInternet(true, BrainManager.serverURL));
			Assert.True(RunUntil(() => ULSUIManager.isOnline, 10));
		}
		ULSUIManager.ULSManager.StartCoroutine(ULSUIManager.ULSManager.CheckInternet(true, BrainManager.serverURL));
		Assert.True(RunUntil(() => !ULSUIManager.isOnline, 10));
		Assert.Empty(FrameLoop.Errors);
	}
}
