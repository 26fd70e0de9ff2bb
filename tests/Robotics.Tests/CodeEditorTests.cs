/*
 * Tests of the Title screen's code editor, each driving a fresh TitleScene: a test builds
 * single-quoted JSON block trees with B, Value and Chain, loads them onto the map, then checks the
 * generated sketch, the pre-compile messages, the settings popups, the trash, save and reopen, and
 * the code view. Next, Shown and Pick read the block below another, read a block's displayed value
 * and drive a dropdown. xUnit builds a new instance for each fact, so no map or file state carries
 * between tests. Every test ends by asserting that FrameLoop.Errors is empty, so an error logged
 * during any frame fails it.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The code editor on the Title screen: blocks joined on the map, their settings, the generated
/// sketch, the pre-compile check, save and load, and the code view.
/// </summary>
public class CodeEditorTests : SceneTest
{
	/// <summary>
	/// Built in the constructor, so each test starts from its own scene.
	/// </summary>
	readonly TitleScene s;

	public CodeEditorTests()
	{
		// Every test starts logged in as Tester; the save tests later read and write under that
		// user's directory.
		s = new TitleScene();
		s.User("Tester");
	}

	/// <summary>A block as Save writes it; more holds its further keys.</summary>
	static string B(string type, string more = "")
	{
		// more must begin with a comma: B("CodeBeep") gives {'type':'CodeBeep'}, and B("CodeWait",
		// Value("2")) gives {'type':'CodeWait','settings':{'value':'2'}}.
		return "{'type':'" + type + "'" + more + "}";
	}

	static string Value(string value)
	{
		// Only a fragment, meant to be passed as the more of B.
		return ",'settings':{'value':'" + value + "'}";
	}

	/// <summary>Blocks each hanging from the main connector of the one before.</summary>
	static string Chain(params string[] blocks)
	{
		// Works from the last block back, so each block ends up nested in the one before. For
		// Chain(B("A"), B("B")), the closing brace of A is cut off and
		// ",'mainProcConn':{'type':'B'}}" is added, giving
		// {'type':'A','mainProcConn':{'type':'B'}}. Each block must end in a brace, and an empty
		// array throws on the index.
		string json = blocks[blocks.Length - 1];
		for (int i = blocks.Length - 2; i >= 0; i--)
		{
			json = blocks[i].Substring(0, blocks[i].Length - 1) + ",'mainProcConn':" + json + "}";
		}
		return json;
	}

	static CodeComponent Next(CodeComponent block)
	{
		// Null both at the end of a chain and on a block whose main connector holds nothing.
		Connection next = block.mainProcedureConnection.attachedConnection;
		return next == null ? null : next.parentComponent;
	}

	static string Shown(CodeComponent block)
	{
		// Takes the first text mesh under Base/Content/Value; a block without that path throws
		// here.
		return block.transform.Find("Base/Content/Value").GetComponentInChildren<tk2dTextMesh>().text;
	}

	/// <summary>Opens the selected block's dropdown and taps the option with that label.</summary>
	static void Pick(CodeComponent block, string label)
	{
		// The block must already be selected with Tap, so that its settings holder holds the popup
		// and its dropdown.
		Dropdown dropdown = block.settingsHolder.GetComponentInChildren<Dropdown>();
		TitleScene.Press(dropdown.valueBox);
		// Pressing the value box opens the list, which makes the ListItems found here; with no
		// matching label, Array.Find gives null to Press.
		TitleScene.Press(Array.Find(dropdown.GetComponentsInChildren<ListItem>(), item => item.data.label == label));
	}

	[Fact]
	public void GeneratesTheSketchFromTheTemplateWithSensorInitsAndTypes()
	{
		// Main, MotorsOn, Wait 2, MotorsOff, End: the nested CodeNumberValue becomes the argument
		// of wait.
		s.Load(Chain(B("CodeMain"), B("CodeMotorsOn"), B("CodeWait", ",'valueConnA':" + B("CodeNumberValue", Value("2"))), B("CodeMotorsOff"), B("CodeEnd")));
		// Tabs in the template become four spaces, so the expected text matches the indentation of
		// the generated code.
		string template = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Arduino/base_sketch.txt")).Replace("\t", "    ");
		Assert.Equal(template.Replace("%VARIABLES%", "").Replace("%INIT%", "\n    brain.init();\n")
			.Replace("%METHODS%", "void Cortex_Main() {\n    brain.motorsOn();\n    brain.wait(2);\n    brain.motorsOff();\n}\n\n"), s.title.GenerateCode());

		// Ports used: light on 2, analog sensor on 5, ultrasonic on 1, each nested as a value
		// where one is taken.
		s.Load(Chain(B("CodeMain"), B("CodeLightOn", Value("2")), B("CodeWait", ",'valueConnA':" + B("CodeSensorValue", Value("5"))),
			B("CodeMotorsSetPowerValue", ",'valueConnA':" + B("CodeUSensorValue", Value("1"))), B("CodeEnd")));
		string code = s.title.GenerateCode();
		Assert.Contains("    brain.lightOn(2);\n    brain.wait(brain.sensorValue(5));\n    brain.motorsSetPower(brain.ultrasonicSensorValue(1));\n", code);
		// The init lines go sensors first, then lights, then ultrasonics, not in block order.
		Assert.Contains("void setup() {\n    brain.init();\n    brain.initSensor(5);\n    brain.initLight(2);\n    brain.initUltrasonic(1);\n}", code);
		// Indexed by port: 1 Ultrasonic, 2 LED, 5 Analog, the other five None; the manager holds
		// the same array after generation.
		SensorType[] types = { SensorType.None, SensorType.Ultrasonic, SensorType.LED, SensorType.None, SensorType.None, SensorType.Analog, SensorType.None, SensorType.None };
		Assert.Equal(types, CodeGenerator.GetSensorTypes(false));
		Assert.Equal(types, BrainManager.Instance.cortexSensorTypes);

		// Set blocks with nothing attached still give whole assignments.
		s.Load(Chain(B("CodeMain"), B("CodeMakeGlobal", Value("a")), B("CodeSetNumber", Value("a")), B("CodeSetBoolean", Value("a")), B("CodeEnd")));
		// The variable named a becomes Cortex_Var_a; the empty SetNumber gives 0 and the empty
		// SetBoolean gives TRUE.
		Assert.Contains("    Cortex_Var_a = 0;\n    Cortex_Var_a = TRUE;\n", s.title.GenerateCode());
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void AProjectWithNoBlocksOrWithATypeThatHasNoPrefabStillOpens()
	{
		// An empty string holds no blocks, and loading must still finish.
		s.Load("");
		Assert.False(s.componentMap.isLoading);

		// The unknown types CodeGone and Gone are dropped, and the CodeBeep hanging from CodeGone
		// goes with it, so only CodeMain and the toggle remain.
		s.Load(B("CodeMain") + "," + Chain(B("CodeGone", ",'x':'400','y':'0'"), B("CodeBeep")), B("Gone") + "," + B("UserControlToggle"));
		Assert.False(s.componentMap.isLoading || s.controlMap.isLoading);
		Assert.IsType<CodeMain>(Assert.Single(s.componentMap.gameObject.GetComponentsInChildren<CodeComponent>(true)));
		Assert.IsType<UserControlToggle>(Assert.Single(s.controlMap.componentList));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void DroppedBlocksJoinSpliceDetachAndGoToTheTrashWithTheirChildren()
	{
		s.Open(new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "NewProgram")));
		CodeMain main = s.Find<CodeMain>();
		CodeEnd end = s.Find<CodeEnd>();
		// Offset of the top connector inside a block; a drop point is a connector's position minus
		// this, so the new block's top lands on that connector plus the added offset.
		Vector2 top = s.blocks["CodeMotorsOn"].transform.Find("Connections/top").localPosition;

		// Onto Main's occupied connector, 18 units off: MotorsOn splices in and End hangs below it.
		CodeComponent on = s.DropNew("CodeMotorsOn", (Vector2)main.mainProcedureConnection.transform.position - top + new Vector2(15, 10));
		Assert.Same(on, Next(main));
		Assert.Same(end, Next(on));

		// Far from any connector a block stays on its own; near a free one (25 units off) it joins.
		CodeComponent off = s.DropNew("CodeMotorsOff", new Vector2(400, -200));
		// Still a direct child of the map, which means nothing joined it.
		Assert.Same(s.componentMap.transform, off.transform.parent);
		CodeComponent reverse = s.DropNew("CodeMotorsReverse", (Vector2)off.mainProcedureConnection.transform.position - top + new Vector2(-20, 15));
		Assert.Same(reverse, Next(off));
		// Joining snaps: the top connector of MotorsReverse sits exactly on the connector of
		// MotorsOff.
		Assert.Equal((Vector2)off.mainProcedureConnection.transform.position, (Vector2)reverse.transform.Find("Connections/top").position);

		// Dragged off, MotorsOn leaves Main and takes End with it.
		s.Drag(on, new Vector2(-300, -300));
		Assert.Null(Next(main));
		Assert.Same(end, Next(on));

		// Into the trash, grabbed while the can still hides after the last drop: the dialog asks,
		// and yes removes MotorsOff with MotorsReverse.
		s.Drag(off, s.trashCan.transform.position);
		Assert.True(s.trashCan.dialog.gameObject.activeInHierarchy);
		TitleScene.Press(s.trashCan.yesButton);
		s.Settle();
		// Destroyed Unity objects compare equal to null once Settle has let the destroy happen.
		Assert.True(off == null && reverse == null);
		// Main, MotorsOn and End are what is left.
		Assert.Equal(3, s.componentMap.gameObject.GetComponentsInChildren<CodeComponent>(true).Length);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SettingsChangeTheShownValueTheCodeAndReachTheManager()
	{
		s.Load(Chain(B("CodeMain"), B("CodeLightOn"), B("CodeSelectMotors"), B("CodeMotorsSetPower"),
			B("CodeWait", ",'valueConnA':" + B("CodeNumberValue", Value("2"))), B("CodeEnd")));
		// A fresh load does not count as a change.
		Assert.False(s.title.projectHasChanged);

		// Dropdown: open the list and pick port 3.
		CodeComponent light = s.Find<CodeLightOn>();
		s.Tap(light);
		Assert.True(light.settingsHolder.GetComponentInChildren<SettingsPopup>() != null);
		Pick(light, "3");
		s.Settle();
		Assert.Equal("3", Shown(light));
		Assert.Contains("    brain.lightOn(3);\n", s.codeView.codeText.text);
		// Moving the light to port 3 also updates the manager's sensor types.
		Assert.Equal(SensorType.LED, BrainManager.Instance.cortexSensorTypes[3]);
		Assert.True(s.title.projectHasChanged);

		// Option group: add motor B to A.
		CodeComponent motors = s.Find<CodeSelectMotors>();
		s.Tap(motors);
		// A is selected already, so pressing only B gives the shown AB.
		foreach (OptionButton option in motors.settingsHolder.GetComponentsInChildren<OptionButton>())
		{
			if (option.data.label == "B")
			{
				TitleScene.Press(option);
			}
		}
		s.Settle();
		Assert.Equal("AB", Shown(motors));
		Assert.Contains("brain.selectMotors(\"AB\");", s.codeView.codeText.text);

		// Slider: drag the knob from 100% half the track to the left.
		CodeComponent power = s.Find<CodeMotorsSetPower>();
		s.Tap(power);
		tk2dUIItem knob = power.settingsHolder.GetComponentInChildren<Slider>().transform.Find("Knob").GetComponent<tk2dUIItem>();
		tk2dUIManager.Press(knob, true);
		// 231.5 units is half of the track, so the knob moves from 100 to 50.
		Input.mousePosition = Input.mousePosition - new Vector3(231.5f, 0, 0);
		FrameLoop.RunFrame();
		tk2dUIManager.Press(knob, false);
		s.Settle();
		Assert.Equal("50", Shown(power));
		Assert.Contains("brain.motorsSetPowerPercent(50);", s.codeView.codeText.text);

		// Text entry: type 7.
		CodeComponent number = s.Find<CodeNumberValue>();
		s.Tap(number);
		// Setting Text directly stands in for typing.
		number.settingsHolder.GetComponentInChildren<tk2dUITextInput>().Text = "7";
		s.Settle();
		Assert.Equal("7", Shown(number));
		Assert.Contains("brain.wait(7);", s.codeView.codeText.text);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void PreCompileCheckPassesACompleteProgramAndNamesEachFault()
	{
		// A balanced group: left parenthesis, boolean, right parenthesis, joined through logic
		// connectors.
		string paren = B("CodeLeftParenthesis", ",'logicConn':" + B("CodeBooleanValue", ",'logicConn':" + B("CodeRightParenthesis")));
		// Each check has what it needs here: a global for SetNumber, a joystick for the virtual
		// sensor value, a procedure for the call, and a complete logic group for the if. Null
		// means the check passed.
		s.Load(Chain(B("CodeMain"), B("CodeMakeGlobal"), B("CodeSetNumber", ",'valueConnA':" + B("CodeVirtualSensorValue")), B("CodeCall"),
			B("CodeIf", ",'logicConn':" + paren + ",'altProcConnA':" + B("CodeBeep")), B("CodeEnd")) + "," + Chain(B("CodeProcedure"), B("CodeEnd")),
			B("UserControlJoystick"));
		Assert.Null(s.title.PreCompileCheck());

		// Each program lacks exactly one piece, paired with the exact message the check must
		// return.
		string[][] faults = {
			new string[] { Chain(B("CodeMain"), B("CodeMotorsOn")), "You are missing an END component. Make sure all your procedures have an END." },
			new string[] { Chain(B("CodeMain"), B("CodeWait"), B("CodeEnd")), "You are missing a value component. Make sure all value connections have something attached." },
			new string[] { Chain(B("CodeMain"), B("CodeIf"), B("CodeEnd")), "You are missing a logic component. Make sure all your logic statements are complete." },
			new string[] { Chain(B("CodeMain"), B("CodeIf", ",'logicConn':" + B("CodeLeftParenthesis", ",'logicConn':" + B("CodeBooleanValue"))), B("CodeEnd")),
				"You are missing a parenthesis component. Make sure you have matching open and closes parenthesis." },
			new string[] { Chain(B("CodeMain"), B("CodeSetNumber", ",'valueConnA':" + B("CodeNumberValue")), B("CodeEnd")), "You are missing a variable. Make sure you make a variable to use." },
			new string[] { Chain(B("CodeMain"), B("CodeWait", ",'valueConnA':" + B("CodeVirtualSensorValue")), B("CodeEnd")),
				"You are missing a virtual control or sensor. Make sure you have a virtual control or sensor on the controls tab." },
			new string[] { Chain(B("CodeMain"), B("CodeCall"), B("CodeEnd")), "You are missing a procedure. Make sure you make a procedure to call." }
		};
		foreach (string[] fault in faults)
		{
			// Each load replaces the whole map, so faults do not add up.
			s.Load(fault[0]);
			Assert.Equal(fault[1], s.title.PreCompileCheck());
		}
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SavedProjectLoadsBackTheSameAndKeepsItsCompiledFiles()
	{
		// Selection 0 and 1 picks two motors; a power of 0.5 is a fraction, not a percent.
		s.Load(Chain(B("CodeMain"), B("CodeLightOn", Value("3")), B("CodeSelectMotors", ",'settings':{'selection':['0','1']}"),
			B("CodeMotorsSetPower", Value("0.5")), B("CodeWait", ",'valueConnA':" + B("CodeVirtualSensorValue", Value("2"))), B("CodeEnd")),
			B("VirtualSensorAccelerometer", ",'x':'-300','y':'100'"));
		string code = s.title.GenerateCode();
		Assert.Contains("brain.wait(brain.controlValue(2));", code);

		// Save as a new name from the save view.
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == "Save"));
		s.Settle();
		TitleScene.Press(s.saveView.saveSaveAsButton);
		s.saveView.nameEntry.textInput.Text = "Trip";
		FrameLoop.RunFrame();
		TitleScene.Press(s.saveView.saveAsSaveButton);
		// A project is a folder named after the save, with its blocks in text.json.
		string saved = Path.Combine(s.title.currentUserDirectory.FullName, "Trip", "text.json");
		string json = File.ReadAllText(saved);
		Assert.False(s.title.projectHasChanged);

		s.title.SaveCompiled("Trip", code, ":00000001FF");
		// Trip.ino is written into the existing Trip folder; a name with no project folder creates
		// nothing.
		s.title.SaveCompiled("Missing", code, ":00000001FF");
		Assert.Equal(code, File.ReadAllText(Path.Combine(s.title.currentUserDirectory.FullName, "Trip", "Trip.ino")));
		Assert.False(Directory.Exists(Path.Combine(s.title.currentUserDirectory.FullName, "Missing")));

		// Another program is loaded first, so reopening must restore everything from disk.
		s.Load(Chain(B("CodeMain"), B("CodeEnd")));
		s.Open(new DirectoryInfo(Path.GetDirectoryName(saved)));
		Assert.Equal(code, s.title.GenerateCode());
		// Opening the project brings back the hex saved with its compiled files.
		Assert.Equal(":00000001FF", s.status.compiledHex);
		Assert.Equal("Trip", s.saveView.saveName);
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == "Save"));
		s.Settle();
		TitleScene.Press(s.saveView.saveSaveButton);
		// Saving the reopened project unchanged gives byte-for-byte the same JSON.
		Assert.Equal(json, File.ReadAllText(saved));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void NewProgramAndEveryExampleLoadComplete()
	{
		s.Open(new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "NewProgram")));
		Assert.Same(s.Find<CodeEnd>(), Next(s.Find<CodeMain>()));
		// The list is a private field read through reflection; if it were renamed, GetValue would
		// give null and the loop would throw.
		string[] examples = (string[])typeof(LibraryBrowser).GetField("examples", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.libraryBrowser);
		string previous = s.title.GenerateCode();
		foreach (string example in examples)
		{
			s.Open(new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, example)));
			string code = s.title.GenerateCode();
			// Each example must differ from the one opened before it, and the code view must
			// refresh to match.
			Assert.NotEqual(previous, code);
			Assert.Equal(code, s.codeView.codeText.text);
			Assert.Null(s.title.PreCompileCheck());
			previous = code;
		}
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void CodeButtonShowsTheCodeAndCopyPutsItOnTheClipboard()
	{
		s.Load(Chain(B("CodeMain"), B("CodeBeep"), B("CodeEnd")));
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == "Code"));
		s.Settle();
		Assert.True(s.codeView.isOpen);
		Assert.Equal(s.title.GenerateCode(), s.codeView.codeText.text);
		TitleScene.Press(s.codeView.copyButton);
		Assert.Equal(s.title.GenerateCode(), UniPasteBoard.GetClipBoardString());
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ACallKeepsTheProcedureItChoseWhenAnotherIsRemoved()
	{
		// Three procedures, each with its own End and placed apart so that none joins another.
		s.Load(Chain(B("CodeMain"), B("CodeCall"), B("CodeEnd")) + "," + Chain(B("CodeProcedure", Value("P1") + ",'x':'500','y':'0'"), B("CodeEnd"))
			+ "," + Chain(B("CodeProcedure", Value("P2") + ",'x':'500','y':'-300'"), B("CodeEnd"))
			+ "," + Chain(B("CodeProcedure", Value("P3") + ",'x':'500','y':'-600'"), B("CodeEnd")));
		CodeComponent call = s.Find<CodeCall>();
		s.Tap(call);
		Pick(call, "P2");
		Assert.Contains("    Cortex_Proc_P2();\n", s.title.GenerateCode());

		// P1 is removed after the call chose P2, so the call's choice must not shift to a
		// neighbouring entry.
		s.Drag(Array.Find(s.componentMap.GetComponentsInChildren<CodeProcedure>(), p => p.GetValue() == "P1"), s.trashCan.transform.position);
		TitleScene.Press(s.trashCan.yesButton);
		s.Settle();
		Assert.Equal(3, s.componentMap.procedureComponents.Count);
		Assert.Contains("    Cortex_Proc_P2();\n", s.title.GenerateCode());

		// With no Main on the map, a call still offers the procedures.
		s.Load(Chain(B("CodeProcedure", Value("P1")), B("CodeCall"), B("CodeEnd")));
		call = s.Find<CodeCall>();
		s.Tap(call);
		Pick(call, "P1");
		Assert.Contains("    Cortex_Proc_P1();\n", s.title.GenerateCode());
		Assert.Empty(FrameLoop.Errors);
	}
}
