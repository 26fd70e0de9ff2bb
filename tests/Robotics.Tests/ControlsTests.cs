using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The Controls tab: placing widgets and their channels, driving them while a program runs, the
/// phone's virtual sensors, the brain's physical sensors, and save and load of the layout.
/// </summary>
public class ControlsTests : SceneTest
{
	const string Virtuals = "VirtualSensorAccelerometer VirtualSensorCompass VirtualSensorGPS VirtualSensorMicrophone VirtualSensorBrightness";
	const string Drivers = "UserControlButton UserControlToggle UserControlSlide UserControlSwipe UserControlCoords UserControlJoystick UserControlLines";

	TitleScene s;

	/// <summary>Builds the Title scene (after a test has set the device state BrainManager.Start
	/// reads), logs in, loads a project with a control block and those widgets ("Type" or
	/// "Type {settings}", laid out five to a row) and opens the Controls tab.</summary>
	void Start(params string[] widgets)
	{
		s = new TitleScene();
		s.User("Tester");
		string controls = "";
		for (int i = 0; i < widgets.Length; i++)
		{
			string[] w = widgets[i].Split(new char[] { ' ' }, 2);
			controls += (i > 0 ? "," : "") + "{'type':'" + w[0] + "','x':'" + (-600 + 300 * (i % 5)) + "','y':'" + (300 - 300 * (i / 5)) + "'"
				+ (w.Length > 1 ? ",'settings':" + w[1] : "") + "}";
		}
		s.Load("{'type':'CodeMain'},{'type':'CodeVirtualSensorValue','x':'400','y':'-300'}", controls);
		Tab("Controls");
	}

	void Tab(string name)
	{
		TitleScene.Press(Array.Find(s.title.buttons, b => b.name == name));
		s.Settle();
	}

	List<ControlComponent> Widgets
	{
		get { return s.controlMap.componentList; }
	}

	static string Channels(ControlData[] data)
	{
		return string.Join(" ", Array.ConvertAll(data, d => d.name + "#" + d.index + "=" + d.value));
	}

	/// <summary>Values by channel, as the board keeps them.</summary>
	static string Channels(Dictionary<int, int> values)
	{
		List<int> keys = new List<int>(values.Keys);
		keys.Sort();
		return string.Join(" ", keys.ConvertAll(k => k + "=" + values[k]));
	}

	static tk2dUIItem Item(Component widget, string path)
	{
		return (path == "." ? widget.transform : widget.transform.Find(path)).GetComponent<tk2dUIItem>();
	}

	static SettingsPopup Popup(ControlComponent widget)
	{
		return widget.settingsHolder.gameObject.GetComponentsInChildren<SettingsPopup>(true)[0];
	}

	/// <summary>Presses an item with the pointer at the origin, moves the pointer by, and lets go
	/// unless hold.</summary>
	static void Drag(tk2dUIItem item, Vector2 by, bool hold = false)
	{
		Input.mousePosition = Vector3.zero;
		FrameLoop.RunFrame();
		tk2dUIManager.Press(item, true);
		FrameLoop.RunFrame();
		Input.mousePosition = by;
		FrameLoop.RunFrame();
		FrameLoop.RunFrame();
		if (!hold)
		{
			tk2dUIManager.Press(item, false);
			FrameLoop.RunFrame();
		}
	}

	/// <summary>Drives every user widget of Drivers as a user would: holds the button, taps the
	/// toggle, drags the slide, swipes up, drags the pad, the lines knob and the stick (held).</summary>
	void DriveAll()
	{
		tk2dUIManager.Press(Item(Widgets[0], "."), true);
		TitleScene.Press(Item(Widgets[1], "."));
		Drag(Item(Widgets[2], "Knob"), new Vector2(180, 0));
		Drag(Item(Widgets[3], "Area"), new Vector2(0, 100));
		Drag(Item(Widgets[4], "Knob"), new Vector2(90, -180));
		Drag(Item(Widgets[6], "Knob"), new Vector2(-90, 180));
		Drag(Item(Widgets[5], "Stick"), new Vector2(-27.5f, 0), true);
	}

	/// <summary>Waits for the brain link the tray opens on its own, taps Start and waits for the map
	/// to go Interactive as the board reports the program running.</summary>
	void Run()
	{
		Assert.True(RunUntil(() => BrainManager.Instance.GetBridgeState() == Stk500Helpers.ProtocolState.LINKED && s.status.startButton.gameObject.activeInHierarchy, 10f));
		TitleScene.Press(s.status.startButton);
		Assert.True(RunUntil(() => s.controlMap.mode == ControlsMode.Interactive, 3f));
	}

	[Fact]
	public void PlacedWidgetsClaimTheLowestFreeChannelsAndListThemForTheControlBlocks()
	{
		Start();
		ControlComponent joystick = s.DropControl("UserControlJoystick", new Vector2(-300, 200));
		ControlComponent toggle = s.DropControl("UserControlToggle", new Vector2(0, 200));
		ControlComponent accelerometer = s.DropControl("VirtualSensorAccelerometer", new Vector2(300, 200));
		ControlComponent ir = s.DropControl("PhysicalSensorIR", new Vector2(-300, -200));
		Assert.Equal("CONTROL_X#1=0 CONTROL_Y#2=0", Channels(joystick.GetData()));
		Assert.Equal("CONTROL#3=0", Channels(toggle.GetData()));
		Assert.Equal("VIRTUAL_X#4=0 VIRTUAL_Y#5=0", Channels(accelerometer.GetData()));
		Assert.Empty(ir.GetData());

		// Into the trash: its channels are free again, and a new widget takes the lowest first.
		s.Drag(TitleScene.Corner(joystick), s.trashCan.transform.position);
		TitleScene.Press(s.trashCan.yesButton);
		s.Settle();
		Assert.True(joystick == null);
		ControlComponent lines = s.DropControl("UserControlLines", new Vector2(0, -200));
		Assert.Equal("CONTROL_X#1=0 CONTROL_Y#2=0 CONTROL_Z#6=0", Channels(lines.GetData()));

		// The control block on the Build tab offers every channel by name, sorted.
		Tab("Build");
		CodeComponent block = s.Find<CodeVirtualSensorValue>();
		s.Tap(block);
		OptionData[] options = block.settingsHolder.GetComponentInChildren<Dropdown>().data;
		Assert.Equal("CONTROL=3 CONTROL_X=1 CONTROL_Y=2 CONTROL_Z=6 VIRTUAL_X=4 VIRTUAL_Y=5", string.Join(" ", Array.ConvertAll(options, o => o.label + "=" + o.value)));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void WhileAProgramRunsTheWidgetsTakeInputAndTheBoardGetsTheirValues()
	{
		Start(Drivers.Split(' '));
		Run();
		DriveAll();
		string driven = "CONTROL#1=1023 CONTROL#2=1023 CONTROL#3=512 CONTROL#4=1 CONTROL_X#5=767 CONTROL_Y#6=0 CONTROL_X#7=-511 CONTROL_Y#8=0 CONTROL_X#9=255 CONTROL_Y#10=1023 CONTROL_Z#11=0";
		Assert.Equal(driven, Channels(s.controlMap.GetControlData()));
		Dictionary<int, int> expected = new Dictionary<int, int>();
		foreach (ControlData d in s.controlMap.GetControlData())
		{
			expected[d.index] = d.value;
		}
		Assert.True(RunUntil(() => Channels(expected) == Channels(BluetoothPlugin.Board.VirtualSensorValues), 2f));

		// Let go of the button and the stick: both fall back to 0, and so does the board's copy.
		tk2dUIManager.Press(Item(Widgets[0], "."), false);
		tk2dUIManager.Press(Item(Widgets[5], "Stick"), false);
		FrameLoop.RunFor(0.5f);
		expected[1] = expected[7] = 0;
		Assert.True(RunUntil(() => Channels(expected) == Channels(BluetoothPlugin.Board.VirtualSensorValues), 2f));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void VirtualSensorsCarryThePhonesReadings()
	{
		SystemInfo.supportsAccelerometer = true;
		Input.acceleration = new Vector3(0.25f, -0.1f, 0);
		Input.compass.present = true;
		Input.compass.magneticHeading = 90;
		Input.location.status = LocationServiceStatus.Running;
		Input.location.lastData = new LocationInfo { latitude = 45.12345f, longitude = -73.5f };
		Microphone.devices = new string[] { "Built-in Microphone" };
		Microphone.level = 0.5f;
		Start(Virtuals.Split(' '));
		FrameLoop.RunFor(0.3f);
		ControlData[] data = s.controlMap.GetControlData();
		Assert.Equal("VIRTUAL_X#1=511 VIRTUAL_Y#2=-204 VIRTUAL#3=90 VIRTUAL_LAT#4=4512345 VIRTUAL_LON#5=-7350000 VIRTUAL#6=511", Channels(data).Substring(0, Channels(data).LastIndexOf(" ")));
		Assert.InRange(data[6].value, BrainManager.Instance.lightBrightness - 1, BrainManager.Instance.lightBrightness);

		// Headings either side of north average to north, not to south.
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; clock.ElapsedMilliseconds < 400; i++)
		{
			Input.compass.magneticHeading = i % 2 == 0 ? 350 : 10;
			FrameLoop.RunFrame();
		}
		int heading = s.controlMap.GetControlData()[2].value;
		Assert.True(heading <= 10 || heading >= 350, "heading " + heading);

		// The device has every sensor but brightness, which BrainManager never reports available.
		foreach (VirtualSensorComponent w in Widgets)
		{
			bool warn = w is VirtualSensorBrightness;
			Assert.Equal(warn, w.warningIcon.gameObject.activeSelf);
			Assert.Equal(warn, Popup(w).warningIcon.gameObject.activeSelf);
			Assert.Equal(warn ? w.settingsDescriptionDisabled : w.settingsDescription, Popup(w).descriptionTextMesh.text);
		}
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void PhysicalSensorPanelsShowTheBrainsReadingAndInitTheirPort()
	{
		Start("PhysicalSensorIR {'value':'1'}", "PhysicalSensorLED {'value':'2'}", "PhysicalSensorLight {'value':'3'}", "PhysicalSensorTouch {'value':'4'}",
			"PhysicalSensorTouchCounter {'value':'5','name':'Hits'}", "PhysicalSensorUltrasonic {'value':'0'}");
		int[] readings = { 100, 300, 1, 700, 600, 900 };
		for (int port = 0; port < readings.Length; port++)
		{
			BluetoothPlugin.Board.SetSensorValue(port, readings[port]);
		}
		Assert.True(RunUntil(() => BrainManager.Instance.GetSensorValue(5) == 900, 10f));
		FrameLoop.RunFrame();
		string[] shown = { "1 300 Light", "2 On", "3 700 Light", "4 On", "5 Hits 1 On", "0 100 Fill" };
		for (int i = 0; i < shown.Length; i++)
		{
			Assert.Equal(shown[i], string.Join(" ", Array.ConvertAll(Widgets[i].GetComponentsInChildren<tk2dTextMesh>(), t => t.text))
				+ " " + string.Join(" ", Array.ConvertAll(Widgets[i].GetComponentsInChildren<tk2dBaseSprite>(), p => p.name)));
		}
		Assert.Equal(78, Widgets[5].transform.Find("Fill").GetComponent<tk2dSlicedSprite>().dimensions.y);
		Assert.Contains("void setup() {\n    brain.init();\n    brain.initSensor(1);\n    brain.initSensor(3);\n    brain.initSensor(4);\n    brain.initSensor(5);\n    brain.initLight(2);\n    brain.initUltrasonic(0);\n}", s.title.GenerateCode());

		// Another project takes the panels away; the counter's handler goes from BrainManager too.
		s.Open(s.Project("Other", "{'type':'CodeMain'}"));
		Assert.Null(BrainManager.Instance.OnRunningChange);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void EachWidgetsSettingsAndChannelsSurviveSaveAndLoad()
	{
		Start((Drivers + " " + Virtuals.Replace(" VirtualSensorBrightness", "") + " PhysicalSensorIR PhysicalSensorTouchCounter PhysicalSensorUltrasonic").Split(' '));
		List<ControlComponent> widgets = new List<ControlComponent>(Widgets);
		for (int i = 0; i < widgets.Count; i++)
		{
			s.Tap(TitleScene.Corner(widgets[i]));
			SettingsPopup popup = Popup(widgets[i]);
			Assert.True(popup.gameObject.activeInHierarchy);
			TextEntry name = popup.GetComponentInChildren<TextEntry>();
			if (name != null)
			{
				name.textInput.Text = "W" + i;
				FrameLoop.RunFrame();
			}
			Dropdown dropdown = popup.GetComponentInChildren<Dropdown>();
			if (dropdown != null)
			{
				TitleScene.Press(dropdown.valueBox);
				ListItem[] items = dropdown.GetComponentsInChildren<ListItem>();
				TitleScene.Press(items[items.Length - 1]);
			}
		}
		s.title.DeselectComponent();
		RunUntil(() => !Holoville.HOTween.HOTween.IsTweening(s.controlMap.transform), 2f);
		Run();
		TitleScene.Press(Item(widgets[1], "."));
		Drag(Item(widgets[2], "Knob"), new Vector2(90, 0));
		Assert.Equal("W1#2=1023 W2#3=256", Channels(new ControlData[] { widgets[1].GetData()[0], widgets[2].GetData()[0] }));
		string layout = s.controlMap.GetSaveData().ToString();
		Tab("Save");
		TitleScene.Press(s.saveView.saveSaveButton);
		string saved = Path.Combine(s.title.currentUserDirectory.FullName, "Test", "text.json");
		string json = File.ReadAllText(saved);

		s.Open(s.Project("Other", "{'type':'CodeMain'}"));
		s.Open(new DirectoryInfo(Path.GetDirectoryName(saved)));
		Assert.Equal(layout, s.controlMap.GetSaveData().ToString());

		// The loaded toggle shows On and a tap turns it off; the slider keeps sending its value.
		Assert.True(Widgets[1].transform.Find("On").gameObject.activeSelf);
		Tab("Controls");
		Run();
		TitleScene.Press(Item(Widgets[1], "."));
		Assert.Equal("W1#2=0 W2#3=256", Channels(new ControlData[] { Widgets[1].GetData()[0], Widgets[2].GetData()[0] }));
		TitleScene.Press(Item(Widgets[1], "."));
		foreach (string setting in new string[] { "W12", "Right", "PressAndHold", "\"value\":\"7\"" })
		{
			Assert.Contains(setting, layout);
		}
		Tab("Save");
		TitleScene.Press(s.saveView.saveSaveButton);
		Assert.Equal(json, File.ReadAllText(saved));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void LoadedChannelsAreKeptNewOnesFillTheGapsAndAnotherProjectFreesThemAll()
	{
		Start("UserControlToggle {'name':'T','controlData':[{'name':'T','index':'2','value':'0'}]}",
			"UserControlJoystick {'name':'J','controlData':[{'name':'J_X','index':'4','value':'0'},{'name':'J_Y','index':'5','value':'0'}]}");
		Assert.Equal("T#2=0 J_X#4=0 J_Y#5=0", Channels(s.controlMap.GetControlData()));
		Assert.Equal("CONTROL_X#1=0 CONTROL_Y#3=0 CONTROL_Z#6=0", Channels(s.DropControl("UserControlLines", new Vector2(300, -300)).GetData()));
		s.Open(s.Project("Other", "{'type':'CodeMain'}"));
		Assert.Equal("CONTROL#1=0", Channels(s.DropControl("UserControlToggle", new Vector2(0, 0)).GetData()));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void OnlyWhileAProgramRunsDoWidgetsTakeInputAndThenTheyCannotBeMovedOrSelected()
	{
		Start(Drivers.Split(' '));
		string idle = Channels(s.controlMap.GetControlData());
		Assert.False(Widgets[2].transform.Find("Knob").collider.enabled);
		DriveAll();
		tk2dUIManager.Press(Item(Widgets[0], "."), false);
		tk2dUIManager.Press(Item(Widgets[5], "Stick"), false);
		FrameLoop.RunFor(0.5f);
		Assert.Equal(idle, Channels(s.controlMap.GetControlData()));

		// A widget selected in Edit mode is let go when the program starts; then a tap does not
		// select a widget and a drag does not move it, whether its body turns into a trigger
		// (toggle) or drops its collider (joystick). Once stopped, a drag moves it again.
		ControlComponent toggle = Widgets[1], joystick = Widgets[5];
		s.Tap(TitleScene.Corner(toggle));
		Assert.True(Popup(toggle).gameObject.activeInHierarchy);
		Run();
		Assert.False(Popup(toggle).gameObject.activeInHierarchy);
		s.Tap(TitleScene.Corner(toggle));
		Assert.False(Popup(toggle).gameObject.activeInHierarchy);
		Vector3[] at = { toggle.transform.localPosition, joystick.transform.localPosition };
		s.Drag(TitleScene.Corner(joystick), (Vector2)joystick.transform.position + new Vector2(0, -150));
		s.Drag(TitleScene.Corner(toggle), (Vector2)toggle.transform.position + new Vector2(150, 0));
		Assert.Equal(at, new Vector3[] { toggle.transform.localPosition, joystick.transform.localPosition });
		TitleScene.Press(s.status.stopButton);
		Assert.True(RunUntil(() => !BluetoothPlugin.Board.Running, 2f));
		FrameLoop.RunFor(0.3f);
		Assert.Equal(ControlsMode.Edit, s.controlMap.mode);
		s.Drag(TitleScene.Corner(toggle), (Vector2)toggle.transform.position + new Vector2(0, -150));
		Assert.NotEqual(at[0], toggle.transform.localPosition);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void AWidgetFromASavedProjectKeepsWhatItSendsAcrossTabChanges()
	{
		Start("UserControlToggle {'name':'T','controlData':[{'name':'T','index':'1','value':'0'}]}");
		Run();
		TitleScene.Press(Item(Widgets[0], "."));
		Tab("Build");
		Tab("Controls");
		Assert.Equal("T#1=1023", Channels(s.controlMap.GetControlData()));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void VirtualSensorsWarnWhenThePhoneLacksTheSensorAndCarryNoReading()
	{
		Start(Virtuals.Split(' '));
		FrameLoop.RunFor(0.3f);
		foreach (VirtualSensorComponent w in Widgets)
		{
			Assert.True(w.warningIcon.gameObject.activeSelf);
			Assert.True(Popup(w).warningIcon.gameObject.activeSelf);
			Assert.Equal(w.settingsDescriptionDisabled, Popup(w).descriptionTextMesh.text);
		}
		Assert.StartsWith("VIRTUAL_X#1=0 VIRTUAL_Y#2=0 VIRTUAL#3=0 VIRTUAL_LAT#4=0 VIRTUAL_LON#5=0 VIRTUAL#6=0 ", Channels(s.controlMap.GetControlData()));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ToggleAndPressAndHoldSensorsReadOnlyWhileOn()
	{
		Input.compass.present = true;
		Input.compass.magneticHeading = 90;
		Start("VirtualSensorCompass {'name':'T','activateMode':'Toggle','controlData':[{'name':'T','index':'1','value':'0'}]}",
			"VirtualSensorCompass {'name':'H','activateMode':'PressAndHold','controlData':[{'name':'H','index':'2','value':'0'}]}");
		FrameLoop.RunFor(0.3f);
		Assert.Equal("T#1=0 H#2=0", Channels(s.controlMap.GetControlData()));
		TitleScene.Press(Item(Widgets[0], "Toggle"));
		tk2dUIManager.Press(Item(Widgets[1], "Toggle"), true);
		FrameLoop.RunFor(0.3f);
		Assert.Equal("T#1=90 H#2=90", Channels(s.controlMap.GetControlData()));
		tk2dUIManager.Press(Item(Widgets[1], "Toggle"), false);
		Input.compass.magneticHeading = 180;
		FrameLoop.RunFor(0.3f);
		Assert.Equal("T#1=180 H#2=90", Channels(s.controlMap.GetControlData()));
		Assert.Empty(FrameLoop.Errors);
	}
}
