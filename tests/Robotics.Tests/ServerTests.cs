/*
 * Exercises BrainManager's compile requests, the bridge controller's log posts and the UI
 * manager's online check against a local CompileServer. Each test points a server URL at the
 * server, starts the job, then pumps frames with RunUntil until a callback or server output
 * appears. Leaving a using block disposes the server, and two tests then repeat the call to see
 * the unreachable case.
 */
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
	public override void Dispose()
	{
		// The URL is static and outlives this instance, so it is cleared to keep this server's
		// address out of the next test.
		BrainManager.compileServerURL = null;
		base.Dispose();
	}

	[Fact]
	public void CompileSketchKeepsTheServersHex()
	{
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			BrainManager brain = BrainScene.Build();
			List<string> events = new List<string>();
			brain.OnMessage = m => events.Add(m);
			brain.OnCompileSuccess = () => events.Add("success");
			brain.CompileSketch("void setup() {}\nvoid loop() {}");
			Assert.True(RunUntil(() => events.Contains("success"), 10));
			Assert.Equal(":10000000766F69642073657475702829207B7D0A7A\n:0E001000766F6964206C6F6F702829207B7DED\n:00000001FF\n", brain.compiledHex);
			// The order is fixed: start message, endpoint (server url plus /compile), success
			// message, then the success callback.
			Assert.Equal(new[] { "Compiling Sketch", "Using server: " + server.url + "/compile", "Compiled Successfully!", "success" }, events);
			Assert.Empty(FrameLoop.Errors);
		}
	}

	[Fact]
	public void CompileFailsWithTheServersTextOrWithNoServer()
	{
		BrainManager brain = BrainScene.Build();
		string failed = null;
		brain.OnCompileFail = s => failed = s;
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			brain.CompileSketch("");
			Assert.True(RunUntil(() => failed != null, 10));
			Assert.Equal("Error Compiling: \"no sketch was sent\"", failed);
		}
		// Cleared so the wait sees only the second failure; the server is disposed by now, so this
		// failure comes from the connection.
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
			BrainManager brain = BrainScene.Build();
			BrainScene.Controller.debugLogServerUrl = server.url;
			// A one-second interval makes the missed heartbeat show up soon after the board goes
			// silent.
			BrainScene.Controller.heartbeatDetectionInterval = 1f;
			brain.ReconnectBrain(false, true);
			Assert.True(BrainScene.WaitFor(brain, Stk500Helpers.ProtocolState.LINKED, 10));
			BluetoothPlugin.Board.Silent = true; // the board stops talking: a missed heartbeat
			Assert.True(RunUntil(() => server.Output.Contains("log: data="), 10));
			string output = server.Output;
			string session = Regex.Match(output, "session: session=(\\S+)").Groups[1].Value;
			// The session post must reach the server before the log post, and the log body must
			// name that same session id.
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
