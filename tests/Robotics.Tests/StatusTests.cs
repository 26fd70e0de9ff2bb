/*
 * Drives the Title screen's status tray through a TitleScene with a user named Tester, against the
 * compile server and the Bluetooth board, and checks a saved project's thumbnail. Helpers poll the
 * tray each frame: UntilConnected records each distinct upload state, progress value and status
 * line until the tray is back at Connected, Dialog waits for a dialog and returns its text, and
 * Answer clicks one of its buttons by position. Offline cases point compileServerURL at a free
 * port nothing listens on; Dispose clears that static URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The status tray on the Title screen (compile, upload, run, the brain's sensors and state, the
/// message log) against the compile server and the Bluetooth board stand-ins; and the thumbnail
/// a saved project gets for its library tile.
/// </summary>
public class StatusTests : SceneTest
{
	/// <summary>
	/// Main procedure, motors on, then an end block; CompileFaultsEndInTheirDialogs drops the end
	/// to raise the missing-END dialog.
	/// </summary>
	const string Program = "{'type':'CodeMain','mainProcConn':{'type':'CodeMotorsOn','mainProcConn':{'type':'CodeEnd'}}}";
	// What the compile server makes of "void setup() {}\nvoid loop() {}": the sketch's own bytes.
	const string Hex = ":10000000766F69642073657475702829207B7D0A7A\n:0E001000766F6964206C6F6F702829207B7DED\n:00000001FF\n";

	/// <summary>
	/// xUnit makes a new instance per test, so each test gets its own scene and lists.
	/// </summary>
	readonly TitleScene s;
	/// <summary>
	/// Filled by UntilConnected through Note, so a value held over many frames is stored once.
	/// </summary>
	readonly List<string> states = new List<string>();
	readonly List<float> percents = new List<float>();
	readonly List<string> status = new List<string>();

	public StatusTests()
	{
		s = new TitleScene();
		s.User("Tester");
	}

	public override void Dispose()
	{
		BrainManager.compileServerURL = null;
		base.Dispose();
	}

	bool Linked()
	{
		return s.brain.GetBridgeState() == Stk500Helpers.ProtocolState.LINKED;
	}

	/// <summary>The upload state the tray shows (the one active state object).</summary>
	string Shown()
	{
		return Array.Find(s.status.uploadStates, state => state.activeSelf).name;
	}

	/// <summary>Runs frames until the tray is back at Connected, noting each change of the upload
	/// state shown, of the progress bar and of the status text with its icon.</summary>
	void UntilConnected()
	{
		states.Clear();
		percents.Clear();
		status.Clear();
		Assert.True(RunUntil(delegate {
			Note(states, Shown());
			Note(percents, s.status.progressBar.percent);
			Note(status, s.status.statusDebug.text + " " + s.status.connectedIcon.GetComponent<tk2dSprite>().SpriteName);
			// Requiring more than one state keeps the loop from ending on the Connected shown
			// before compiling starts.
			return states.Count > 1 && Shown() == "Connected";
		}, 20));
	}

	static void Note<T>(List<T> seen, T now)
	{
		// Appends only on change: percents seen as 0, 0, 0.5, 0.5, 1 are stored as 0, 0.5, 1.
		if (seen.Count == 0 || !seen[seen.Count - 1].Equals(now))
			seen.Add(now);
	}

	/// <summary>The dialog's message, once one shows.</summary>
	string Dialog()
	{
		Assert.True(RunUntil(() => s.dialogs.dialog.gameObject.activeSelf, 10));
		return s.dialogs.messageText.text;
	}

	void Answer(string button)
	{
		// A press then a release at the button's position makes one click through the mouse input
		// path.
		Vector2 at = s.dialogs.dialog.Find("Buttons/" + button).position;
		TitleScene.Mouse(at, true);
		TitleScene.Mouse(at, false);
	}

	static string Flash(int count)
	{
		return Encoding.ASCII.GetString(BluetoothPlugin.Board.ReadFlash(0, count));
	}

	[Fact]
	public void CompileButtonCompilesAndUploadsWithEveryStepInTheLog()
	{
		using (CompileServer server = new CompileServer())
		{
			BrainManager.compileServerURL = server.url;
			s.Load(Program);
			Assert.True(RunUntil(Linked, 10));
			TitleScene.Press(s.status.compileButton);
			UntilConnected();
			Assert.Equal(new[] { "Compiling", "Uploading", "Connected" }, states);
			Assert.Equal(new[] { "Connected To Brain IconCheck", "Preparing For Upload IconQuestion", "Writing To Brain IconArrow" }, status);
			string code = s.title.GenerateCode();
			// The compiled hex is also saved into the project folder as Test/Test.hex.
			Assert.Equal(s.brain.compiledHex, File.ReadAllText(Path.Combine(s.title.currentUserDirectory.FullName, "Test/Test.hex")));
			// The bar follows BrainManager's progress page by page, full when the upload completes.
			List<float> rising = new List<float>(percents);
			// A sorted copy equal to the original shows the values never went down.
			rising.Sort();
			Assert.Equal(rising, percents);
			// It starts at 0, ends at exactly 1, and passes at least one value in between.
			Assert.True(percents[0] == 0 && percents[percents.Count - 1] == 1 && percents.Exists(p => p > 0 && p < 1));
			// At 1 the bar's dimensions equal the tray's, so the bar fills it.
			Assert.Equal(s.status.progressBar.tray.dimensions, s.status.progressBar.bar.dimensions);
			Assert.True(RunUntil(Linked, 10));
			// The server's hex carries the code's own bytes, so flash begins with the generated
			// code.
			Assert.Equal(code, Flash(code.Length));
			Assert.Equal(new[] { "Creating Bridge Controller", "Disconnect Brain", "Searching For Brain", "Connect Brain", "Connected To Brain",
				"Compiling Sketch", "Using server: " + server.url + "/compile", "Compiled Successfully!", "Uploading to Brain.",
				"Preparing For Upload", "Writing To Brain", "Connected To Brain" }, s.status.statusMessage.messagesText.text.Split('\n'));
			Assert.Empty(FrameLoop.Errors);
		}
	}

	[Fact]
	public void TrayShowsTheBrainsSensorsAndStateAndRunsItsProgram()
	{
		BrainBoard board = BluetoothPlugin.Board;
		// Ultrasonic and LED get a short suffix on the label, Analog shows only its port number,
		// and ports with no sensor show ----.
		board.SetSensorType(1, (int)SensorType.Ultrasonic);
		board.SetSensorValue(1, 321);
		board.SetSensorType(2, (int)SensorType.LED);
		board.SetSensorValue(2, 7);
		board.SetSensorType(3, (int)SensorType.Analog);
		board.SetSensorValue(3, 512);
		s.Load(Program);
		// Right after loading, before any frame, the tray still shows searching with the gears
		// icon.
		Assert.Equal("Searching For Brain", s.status.statusDebug.text);
		Assert.Equal("IconGears", s.status.connectedIcon.GetComponent<tk2dSprite>().SpriteName);
		// Waits for port 2's label and port 3's value; one more frame lets the remaining fields
		// catch up.
		Assert.True(RunUntil(() => s.status.sensorFields[2].labelTextMesh.text == "2-LED" && s.status.sensorFields[3].valueTextMesh.text != "0", 10));
		FrameLoop.RunFrame();
		string[] shown = Array.ConvertAll(s.status.sensorFields, f => f.labelTextMesh.text + "=" + f.valueTextMesh.text);
		Assert.Equal(new[] { "0=----", "1-US=321", "2-LED=7", "3=512", "4=----", "5=----", "6=----", "7=----" }, shown);
		Assert.Equal("Connected To Brain", s.status.statusDebug.text);
		Assert.Equal("IconCheck", s.status.connectedIcon.GetComponent<tk2dSprite>().SpriteName);

		TitleScene.Press(s.status.startButton);
		// Start runs the board's program, swaps the start button for stop and shows the run bar;
		// stop reverses all three.
		Assert.True(RunUntil(() => board.Running && s.status.stopButton.gameObject.activeSelf, 5));
		Assert.False(s.status.startButton.gameObject.activeSelf);
		Assert.True(s.status.runBar.gameObject.activeSelf);
		TitleScene.Press(s.status.stopButton);
		Assert.True(RunUntil(() => !board.Running && s.status.startButton.gameObject.activeSelf, 5));
		Assert.False(s.status.runBar.gameObject.activeSelf);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void OfflineTheLastBuildIsSentOnYes()
	{
		BrainManager.compileServerURL = "http://127.0.0.1:" + CompileServer.FreePort();
		DirectoryInfo project = s.Project("Test", Program);
		// A previous build saved as Test.hex is what the offline dialog offers to send.
		File.WriteAllText(Path.Combine(project.FullName, "Test.hex"), Hex);
		s.Open(project);
		Assert.True(RunUntil(Linked, 10));
		TitleScene.Press(s.status.compileButton);
		Assert.Equal("Online compiling is not available. Would you like to send the last compiled version?", Dialog());
		// While the dialog waits, the tray stays on Compiling.
		Assert.Equal("Compiling", Shown());
		Answer("Yes");
		UntilConnected();
		// Yes skips compiling, so only Uploading and Connected are recorded.
		Assert.Equal(new[] { "Uploading", "Connected" }, states);
		Assert.True(RunUntil(Linked, 10));
		Assert.Equal("void setup() {}\nvoid loop() {}", Flash(30));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void CompileFaultsEndInTheirDialogs()
	{
		BrainManager.compileServerURL = "http://127.0.0.1:" + CompileServer.FreePort();
		// Without CodeEnd the END dialog comes instead of the offline one, so that check runs
		// before any compile attempt.
		s.Load("{'type':'CodeMain','mainProcConn':{'type':'CodeMotorsOn'}}");
		TitleScene.Press(s.status.compileButton);
		Assert.Equal("You are missing an END component. Make sure all your procedures have an END.", Dialog());
		Assert.Equal("Connected", Shown());
		Answer("Continue");

		// Offline with no build to send.
		s.Load(Program);
		TitleScene.Press(s.status.compileButton);
		Assert.Equal("Online compiling is not available.", Dialog());
		Assert.Equal("Connected", Shown());
		Answer("Continue");

		// Offline with a build that is not Intel HEX: No leaves it; Yes sends it and the upload fails.
		DirectoryInfo project = s.Project("Broken", Program);
		File.WriteAllText(Path.Combine(project.FullName, "Broken.hex"), "not a hex");
		s.Open(project);
		TitleScene.Press(s.status.compileButton);
		Dialog();
		Answer("No");
		Assert.Equal("Connected", Shown());
		TitleScene.Press(s.status.compileButton);
		Dialog();
		Answer("Yes");
		// The failed upload gets its own dialog, and the tray goes back to Connected.
		Assert.Equal("Upload failed. Please try again.", Dialog());
		Assert.Equal("Connected", Shown());
		Answer("Continue");
		Assert.True(RunUntil(Linked, 10)); // and the link comes back
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SavedProjectGetsAThumbnailThatItsLibraryTileShows()
	{
		s.Load(Program);
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == "Save"));
		s.Settle();
		TitleScene.Press(s.saveView.saveSaveButton);
		string image = Path.Combine(s.title.currentUserDirectory.FullName, "Test", "image.png");
		Assert.True(File.Exists(image));
		// Saving writes image.png into the project folder; its first four bytes are the PNG
		// signature's opening.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new List<byte>(File.ReadAllBytes(image)).GetRange(0, 4));

		Application.platform = RuntimePlatform.OSXPlayer;
		s.Settle();
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == "Library"));
		LibraryItem tile = null;
		// Tiles are set up over frames, so the wait looks for the Test tile and its setupComplete
		// flag.
		Assert.True(RunUntil(delegate {
			tile = Array.Find(s.libraryBrowser.GetComponentsInChildren<LibraryItem>(), t => t.projectDirectoryInfo.Name == "Test");
			return tile != null && tile.setupComplete;
		}, 10));
		tk2dSpriteFromTexture picture = tile.drag.Find("Image").GetComponent<tk2dSpriteFromTexture>();
		// The tile shows the saved thumbnail, Screen.height - 20 wide, and hides its placeholder
		// icon.
		Assert.Equal(Screen.height - 20, picture.texture.width);
		Assert.False(tile.iconSprite.gameObject.activeSelf);
		Assert.Empty(FrameLoop.Errors);
	}
}
