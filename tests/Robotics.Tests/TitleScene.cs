/*
 * Builds the Title scene's object tree entirely in code and drives it with simulated pointer and
 * button input, so tests can work the screen as a user would. The constructor fills an inactive
 * prefab holder and an inactive scene root, and wires each manager's fields to hand-made children.
 * It generates every block prefab and side-menu copy from BlockTable and Kinds, runs the
 * BuildUsers, BuildStatus and BuildControls hooks, and only then activates the root, so each Awake
 * sees finished references. The driving methods share one rhythm: set input through Mouse or a
 * direct tk2dUIManager.Press, step frames through FrameLoop, then call Settle to wait until
 * loading, blockers, disabled input and map tweens are over. Project and Load write a project file
 * under the current user's folder, so a test must log in with User first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The Title scene as the Unity player holds it, built as GameObjects (engine scenes and prefabs are
/// not written as assets). Prefabs sit under the inactive <see cref="prefabs"/> holder; the scene
/// is built inactive and woken at once, as a scene load does. Both cameras sit at the origin, so a
/// mouse position is a world point; UI lies at z 10..40, the maps at z 100, the pan button at z 500.
/// Other parts (TitleScene.Users.cs, .Controls.cs, .Status.cs) may add members and fill in their
/// Build* hook, which runs before the scene wakes (BuildControls before the control prefabs are
/// handed to the ControlMap, so it may add to <see cref="controls"/>).
/// </summary>
public partial class TitleScene
{
	/// <summary>
	/// Templates live here, and the holder is deactivated as soon as it is made, so no component
	/// placed under it wakes until a manager clones it out.
	/// </summary>
	public readonly Transform prefabs;
	public readonly MainController main;
	public readonly TitleUIManager title;
	public readonly BrainManager brain;
	public readonly ComponentMap componentMap;
	public readonly ControlMap controlMap;
	public readonly StatusTray status;
	public readonly CodeView codeView;
	public readonly SaveView saveView;
	public readonly LibraryBrowser libraryBrowser;
	public readonly UsersBrowser usersBrowser;
	public readonly TrashCan trashCan;
	public readonly ULSUIManager dialogs;
	public readonly Transform anchor;
	/// <summary>
	/// Map prefabs keyed by GameObject name, which Block sets to the class name (for example
	/// "CodeIf"). Container looks each menu copy's mapPrefab up here, so every entry must exist
	/// before the first Container call.
	/// </summary>
	public readonly Dictionary<string, CodeComponent> blocks = new Dictionary<string, CodeComponent>();
	/// <summary>
	/// Control prefabs gathered during construction and handed to controlMap as an array just
	/// before activation; BuildControls may still append to it.
	/// </summary>
	public readonly List<ControlComponent> controls = new List<ControlComponent>();

	/// <summary>Every block class: its side-menu tab ("-" for none), then its connectors (see Kinds).</summary>
	static readonly string[] BlockTable = {
		"CodeMain - next", "CodeProcedure Procedures next", "CodeEnd Procedures top",
		"CodeCall Procedures top next", "CodeMakeGlobal Procedures top next", "CodeMakeLocal Procedures top next",
		"CodeSetNumber Procedures top next valueA", "CodeSetBoolean Procedures top next logic",
		"CodeVariableValue Procedures plug", "CodeBooleanVariableValue Procedures plugM chainM",
		"CodeMotorsOn Motors top next", "CodeMotorsOff Motors top next", "CodeMotorsReverse Motors top next",
		"CodeMotorsThisWay Motors top next", "CodeMotorsThatWay Motors top next", "CodeMotorsOnFor Motors top next valueA",
		"CodeMotorsSetPower Motors top next", "CodeMotorsSetPowerValue Motors top next valueA",
		"CodeSelectMotors Motors top next", "CodeSelectServos Motors top next valueA",
		"CodeSelectServosContinuous Motors top next", "CodeSelectServosSpeedControlled Motors top next",
		"CodeSelectSVM Motors top next", "CodeCalibrateServos Motors top next", "CodeServoDelay Motors top next valueA",
		"CodeSVDelay Motors top next valueA", "CodeDegreesValue Motors plug",
		"CodeLightOn Lights top next", "CodeLightOff Lights top next", "CodeBeep Lights top next",
		"CodeNote Lights top next valueA valueB", "CodeSend Lights top next",
		"CodeIf Logic top next logic bodyA", "CodeIfElse Logic top next logic bodyA bodyB", "CodeLoop Logic top next bodyA",
		"CodeRepeat Logic top next valueA bodyA", "CodeBreak Logic top next", "CodeWait Logic top next valueA",
		"CodeWaitUntil Logic top next logic", "CodeCompare Logic plugM chainM valueA valueB", "CodeAndOr Logic plugF chainF",
		"CodeNot Logic plugM chainF", "CodeLeftParenthesis Logic plugM chainF", "CodeRightParenthesis Logic plugF chainM",
		"CodeBooleanValue Logic plugM chainM", "CodeArithmatic Misc plug valueA valueB", "CodeNumberValue Misc plug",
		"CodeRandomValue Misc plug", "CodeSensorValue Misc plug", "CodeUSensorValue Misc plug",
		"CodeBooleanSensorValue Misc plugM chainM", "CodeVirtualSensorValue Misc plug",
		"CodeBooleanVirtualSensorValue Misc plugM chainM", "CodeSpacer Misc top next"
	};

	/// <summary>Connector kinds: the CodeComponent field it fills (null for the plug a block hangs from),
	/// type, role, gender, branch and place. Sockets are female, plugs male; in a logic chain operands
	/// (male plug, optional male chain) and operators (female plug, female chain that must be filled)
	/// alternate.</summary>
	static readonly Dictionary<string, object[]> Kinds = new Dictionary<string, object[]> {
		{ "top", new object[] { null, ConnectionType.Procedure, ConnectionRole.Child, ConnectionGender.Male, ConnectionBranch.Main, 0, 30 } },
		{ "next", new object[] { "mainProcedureConnection", ConnectionType.Procedure, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.Main, 0, -30 } },
		{ "bodyA", new object[] { "alternateProcedureConnectionA", ConnectionType.Procedure, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.A, 40, -30 } },
		{ "bodyB", new object[] { "alternateProcedureConnectionB", ConnectionType.Procedure, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.B, 40, -90 } },
		{ "valueA", new object[] { "valueConnectionA", ConnectionType.Value, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.A, 110, 0 } },
		{ "valueB", new object[] { "valueConnectionB", ConnectionType.Value, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.B, 220, 0 } },
		{ "logic", new object[] { "logicConnection", ConnectionType.Logic, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.Main, 110, 0 } },
		{ "plug", new object[] { null, ConnectionType.Value, ConnectionRole.Child, ConnectionGender.Male, ConnectionBranch.Main, -50, 0 } },
		{ "plugM", new object[] { null, ConnectionType.Logic, ConnectionRole.Child, ConnectionGender.Male, ConnectionBranch.Main, -50, 0 } },
		{ "plugF", new object[] { null, ConnectionType.Logic, ConnectionRole.Child, ConnectionGender.Female, ConnectionBranch.Main, -50, 0 } },
		{ "chainM", new object[] { "logicConnection", ConnectionType.Logic, ConnectionRole.Parent, ConnectionGender.Male, ConnectionBranch.Main, 60, 0 } },
		{ "chainF", new object[] { "logicConnection", ConnectionType.Logic, ConnectionRole.Parent, ConnectionGender.Female, ConnectionBranch.Main, 60, 0 } }
	};

	/// <summary>
	/// A partial method with no body elsewhere does nothing when called, so the constructor calls
	/// all three hooks unconditionally.
	/// </summary>
	partial void BuildUsers();
	partial void BuildControls();
	partial void BuildStatus();

	/// <summary>
	/// Order matters throughout: each field another component reads (title, buttons, blocks,
	/// controls) is assigned before the code that reads it, and the scene root stays inactive until
	/// the last line.
	/// </summary>
	public TitleScene()
	{
		prefabs = Go("Prefabs", null).transform;
		// Deactivated before any child is added, so no template underneath ever runs Awake in
		// place.
		prefabs.gameObject.SetActive(false);

		// MainController comes from the start-up scene and persists; it is past its splash here.
		main = Go("MainController", null).AddComponent<MainController>();
		main.fades = new tk2dSprite[0];
		main.slicefades = new tk2dSlicedSprite[0];

		GameObject scene = Go("Title", null);
		// Everything placed under this root stays asleep until SetActive(true) at the end of the
		// constructor, as happens when a scene loads.
		scene.SetActive(false);
		Transform root = scene.transform;

		title = Add<TitleUIManager>(root, "TitleUIManager");
		// Settle later reads this tk2dUIManager back through title.GetComponent, so it must sit on
		// the TitleUIManager's own object.
		title.gameObject.AddComponent<tk2dUIManager>();
		Go("CaptureCamera", title.transform).AddComponent<Camera>().gameObject.AddComponent<Capture>();
		title.UICamera = Add<tk2dCamera>(root, "UICamera");
		title.UICamera.gameObject.AddComponent<Camera>();
		// The MainCamera tag makes this the camera Camera.main returns.
		title.UICamera.gameObject.tag = "MainCamera";
		title.WindowCamera = Add<tk2dCamera>(root, "WindowCamera");
		title.WindowCamera.gameObject.AddComponent<Camera>();
		// A 4096-square collider at z 500, the furthest depth in the scene, so it spans the view
		// behind the maps and every UI layer.
		Box(Go("WindowPanButton", title.WindowCamera.transform, 0, 0, 500), 4096, 4096);
		Transform ui = title.UICamera.transform;
		// PulloutItem looks up "SideMenu/<tab>" and "PulloutMenu" under this anchor.
		anchor = Go("Anchor (UpperLeft)", ui, -1024, 768, 10).transform;
		title.menuTemplates = Go("MenuTemplates", root);

		// Both maps hang from this holder at z 100, behind all UI.
		title.MapsHolder = Go("MapsHolder", root, 0, 0, 100);
		componentMap = title.componentMap = Add<ComponentMap>(title.MapsHolder.transform, "ComponentMap");
		controlMap = title.controlMap = Add<ControlMap>(title.MapsHolder.transform, "ControlMap");

		// Main menu: tabs with BG/Icon; the Users tab is also the users button.
		title.MainMenu = Go("MainMenu", ui, -1024, 708, 10);
		// Collects the six tabs; Tray appends its Tab later, so title.buttons ends with seven
		// items, the tray tab last.
		List<tk2dUIItem> buttons = new List<tk2dUIItem>();
		foreach (string tab in new string[] { "Users", "Library", "Build", "Controls", "Code", "Save" })
		{
			// Each tab's x is 200 * (tabs so far) + 100 within MainMenu: Users at 100, Library at
			// 300, through Save at 1100.
			tk2dUIItem item = Add<tk2dUIItem>(title.MainMenu.transform, tab, 200 * buttons.Count + 100, 0);
			Box(item.gameObject, 200, 120);
			tk2dSlicedSprite bg = Sliced(item.transform, "BG", 200, 120);
			tk2dSprite icon = Add<tk2dSprite>(bg.transform, "Icon");
			buttons.Add(item);
			// The Users tab doubles as the users button: its UsersButton reuses the same BG, Icon
			// and collider rather than making its own.
			if (tab == "Users")
			{
				title.usersButton = item.gameObject.AddComponent<UsersButton>();
				title.usersButton.userLabel = Add<tk2dTextMesh>(item.transform, "Label");
				title.usersButton.icon = icon;
				title.usersButton.background = bg;
				title.usersButton.boxCollider = item.GetComponent<BoxCollider>();
			}
		}
		title.cortexButton = Add<tk2dUIItem>(ui, "CortexButton", 900, 708, 10);

		// Side menu item and pullout, instantiated by the manager.
		title.SideItem = Go("SideItem", prefabs);
		// SideItem and PulloutItem are templates under prefabs, to be cloned rather than shown
		// directly.
		title.SideItem.AddComponent<tk2dUIItem>();
		Box(title.SideItem, 160, 100);
		Transform sideBG = Sliced(title.SideItem.transform, "BG", 160, 100).transform;
		Add<tk2dSprite>(sideBG, "Icon");
		Add<tk2dClippedSprite>(sideBG, "Arrow");
		title.PulloutItem = Go("PulloutItem", prefabs);
		// PulloutItem looks for pullout contents under "ScrollButton/Container/<type>" in the
		// cloned pullout menu.
		Sliced(title.PulloutItem.transform, "ScrollButton", 358, 1416).gameObject.AddComponent<tk2dUIScrollableArea>();
		Add<tk2dUIScrollbar>(title.PulloutItem.transform, "Scrollbar", 345, 0);
		Sliced(title.PulloutItem.transform, "Border", 360, 1416);

		// Block prefabs, then one side-menu container per tab holding menu copies (layer 10) of them.
		List<CodeComponent> mapPrefabs = new List<CodeComponent>();
		// Each BlockTable entry gets exactly one map prefab, so componentMap.codeComponentPrefabs
		// keeps BlockTable's order.
		foreach (string spec in BlockTable)
		{
			CodeComponent block = Block(spec, prefabs);
			blocks[block.name] = block;
			mapPrefabs.Add(block);
		}
		componentMap.codeComponentPrefabs = mapPrefabs.ToArray();
		// Runs after blocks is filled, since each menu copy links to its map prefab by name. The
		// Clipboard, Control, PhysicalSensors and VirtualSensors tabs match no BlockTable entry,
		// so those containers start empty, and CodeMain, listed under "-", appears in none.
		title.MotorComponents = Container("Motors");
		title.ProcedureComponents = Container("Procedures");
		title.LightsComponents = Container("Lights");
		title.LogicComponents = Container("Logic");
		title.MiscComponents = Container("Misc");
		title.ClipboardComponents = Container("Clipboard");
		title.ControlComponents = Container("Control");
		title.PhysicalSensorComponents = Container("PhysicalSensors");
		title.VirtualSensorComponents = Container("VirtualSensors");

		// Control prefabs the examples use; other widgets come from TitleScene.Controls.cs.
		controls.Add(Control<VirtualSensorAccelerometer>(2, "Toggle:item Toggle/Off:sprite Toggle/On:sprite Amount:text BG:sprite BG/Circle:sprite BG/Circle/Up:sliced BG/Circle/Down:sliced BG/Circle/Left:sliced BG/Circle/Right:sliced Shadow/Graphic:sprite"));
		// The parts string follows Control's "path:kind" format; "Stick" is listed twice, so one
		// object gets both a tk2dUIItem and a tk2dSprite.
		controls.Add(Control<UserControlJoystick>(2, "Amount:text Stick:item Stick:sprite"));

		title.SettingsPopupPrefab = Popup();

		// Tray reads the title field and appends its Tab to buttons, so it must run after title is
		// set and before buttons is turned into title.buttons.
		status = title.StatusMenu = Tray(ui, buttons);
		title.buttons = buttons.ToArray();

		// CodeView and SaveView sit at the same spot; each is a pullout panel whose parts are
		// wired here.
		codeView = title.codeView = Add<CodeView>(ui, "CodeView", 424, 648, 10);
		codeView.titleManager = title;
		codeView.pullout = Go("Pullout", codeView.transform).transform;
		codeView.arrowSprite = Add<tk2dSprite>(codeView.pullout, "Arrow");
		codeView.borderSprite = Sliced(codeView.pullout, "Border", 600, 1416);
		codeView.copyButton = Add<tk2dUIItem>(codeView.pullout, "CopyButton");
		codeView.titleText = Add<tk2dTextMesh>(codeView.pullout, "Title");
		codeView.scrollArea = Add<tk2dUIScrollableArea>(codeView.pullout, "ScrollArea");
		codeView.scrollBackground = Sliced(codeView.scrollArea.transform, "Background", 580, 1284);
		codeView.codeText = Add<tk2dTextMesh>(codeView.scrollArea.transform, "Code");
		codeView.scrollTopMask = Add<tk2dUIMask>(codeView.scrollArea.transform, "MaskTop");
		codeView.scrollBottomMask = Add<tk2dUIMask>(codeView.scrollArea.transform, "MaskBottom");
		codeView.scrollbar = Add<tk2dUIScrollbar>(codeView.scrollArea.transform, "Scrollbar");
		codeView.scrollThumbSprite = Sliced(codeView.scrollbar.transform, "Thumb", 20, 65);

		saveView = title.saveView = Add<SaveView>(ui, "SaveView", 424, 648, 10);
		saveView.titleManager = title;
		saveView.pullout = Go("Pullout", saveView.transform).transform;
		saveView.arrowSprite = Add<tk2dSprite>(saveView.pullout, "Arrow");
		saveView.content = Go("Content", saveView.pullout).transform;
		saveView.projectTitle = Add<tk2dTextMesh>(saveView.content, "ProjectTitle");
		saveView.saveSaveButton = Add<tk2dUIItem>(saveView.content, "SaveButton");
		saveView.saveSaveAsButton = Add<tk2dUIItem>(saveView.content, "SaveAsButton");
		// TextEntryAt builds the label, input and background a TextEntry expects.
		saveView.nameEntry = TextEntryAt(saveView.content, "NameEntry");
		saveView.saveAsSaveDisabledButton = Go("SaveAsSaveDisabled", saveView.content);
		saveView.saveAsSaveButton = Add<tk2dUIItem>(saveView.content, "SaveAsSave");
		saveView.saveAsCancelButton = Add<tk2dUIItem>(saveView.content, "SaveAsCancel");

		// The browsers sit at z 20, behind the z 10 menus.
		usersBrowser = title.usersBrowser = Add<UsersBrowser>(ui, "UsersBrowser", 0, 0, 20);
		usersBrowser.manager = title;
		usersBrowser.scrollButton = Add<tk2dUIItem>(usersBrowser.transform, "ScrollButton");
		usersBrowser.nextButton = Add<tk2dUIItem>(usersBrowser.transform, "Next");
		usersBrowser.nextButton.gameObject.AddComponent<tk2dSprite>();
		usersBrowser.prevButton = Add<tk2dUIItem>(usersBrowser.transform, "Prev");
		usersBrowser.prevButton.gameObject.AddComponent<tk2dSprite>();
		usersBrowser.contentHolder = Go("Content", usersBrowser.transform).transform;
		// One UserItem template serves both as the new-user tile and the existing-user tile.
		usersBrowser.newUserButtonPrefab = usersBrowser.userButtonPrefab = Tile<UserItem>();
		usersBrowser.blocker = Sliced(usersBrowser.transform, "Blocker", 4096, 4096);
		NewUserDialog newUser = usersBrowser.newUserDialog = Add<NewUserDialog>(usersBrowser.transform, "NewUserDialog");
		newUser.nameEntry = TextEntryAt(newUser.transform, "NameEntry");
		newUser.nameError = Add<tk2dTextMesh>(newUser.transform, "NameError");
		// DropdownAt reuses the shared ListItem template made for the settings popup's dropdown.
		newUser.colorDropdown = DropdownAt(newUser.transform, "ColorDropdown");
		newUser.yesButton = Add<tk2dUIItem>(newUser.transform, "Yes");
		newUser.noButton = Add<tk2dUIItem>(newUser.transform, "No");

		libraryBrowser = title.libraryBrowser = Add<LibraryBrowser>(ui, "LibraryBrowser", 0, 0, 20);
		libraryBrowser.manager = title;
		libraryBrowser.scrollButton = Add<tk2dUIItem>(libraryBrowser.transform, "ScrollButton");
		libraryBrowser.nextButton = Add<tk2dUIItem>(libraryBrowser.transform, "Next");
		libraryBrowser.nextButton.gameObject.AddComponent<tk2dSprite>();
		libraryBrowser.prevButton = Add<tk2dUIItem>(libraryBrowser.transform, "Prev");
		libraryBrowser.prevButton.gameObject.AddComponent<tk2dSprite>();
		libraryBrowser.gears = Go("Gears", libraryBrowser.transform).transform;
		Add<tk2dSprite>(libraryBrowser.gears, "Gear");
		libraryBrowser.contentHolder = Go("Content", libraryBrowser.transform).transform;
		// One LibraryItem template fills all nine tile-prefab fields, so every library tile has
		// the same parts; Tiles and Page tell them apart only by their Title text.
		LibraryItem libraryItem = Tile<LibraryItem>();
		libraryBrowser.newProgramButtonPrefab = libraryBrowser.userProgramButtonPrefab = libraryItem;
		libraryBrowser.proceduresExampleButtonPrefab = libraryBrowser.motorsExampleButtonPrefab = libraryItem;
		libraryBrowser.repeatExampleButtonPrefab = libraryBrowser.lightExampleButtonPrefab = libraryItem;
		libraryBrowser.virtualExampleButtonPrefab = libraryBrowser.joystickExampleButtonPrefab = libraryItem;
		libraryBrowser.sensorsExampleButtonPrefab = libraryItem;

		// The trash can sits 600 units below the UI camera's centre.
		title.trashCanHolder = Go("TrashCanHolder", ui, 0, -600, 10).transform;
		trashCan = title.trashCan = Add<TrashCan>(title.trashCanHolder, "TrashCan");
		trashCan.closedState = Add<tk2dSprite>(trashCan.transform, "Closed").gameObject;
		trashCan.openState = Add<tk2dSprite>(trashCan.transform, "Open").gameObject;
		trashCan.confirmState = Add<tk2dSprite>(trashCan.transform, "Confirm").gameObject;
		trashCan.dialog = Go("Dialog", trashCan.transform).transform;
		trashCan.yesButton = Add<tk2dUIItem>(trashCan.dialog, "Yes");
		trashCan.noButton = Add<tk2dUIItem>(trashCan.dialog, "No");

		// Title's blocker sits at z 5, nearer than the z 10 menus, and gets a screen-sized
		// collider so it catches presses while active; Settle waits for it to go inactive.
		title.blocker = Sliced(ui, "Blocker", 4096, 4096, 0, 0, 5);
		Box(title.blocker.gameObject, 4096, 4096);
		// The loading bar at z 4 and the dialogs at z 2 are the nearest layers.
		title.loadingBar = Add<LoadingBar>(ui, "LoadingBar", 0, 0, 4);
		title.loadingBar.tray = Sliced(title.loadingBar.transform, "Tray", 332, 20);
		title.loadingBar.bar = Sliced(title.loadingBar.transform, "Bar", 32, 20);

		dialogs = Add<ULSUIManager>(ui, "ULSUIManager", 0, 0, 2);
		dialogs.uiCamera = title.UICamera.GetComponent<Camera>();
		// Answer finds buttons by the path "Buttons/<name>" under this dialog, so the holder must
		// keep that name.
		dialogs.dialog = Go("Dialog", dialogs.transform).transform;
		dialogs.messageText = Add<tk2dTextMesh>(dialogs.dialog, "Message");
		dialogs.buttonHolder = Go("Buttons", dialogs.dialog, 0, -100).transform;
		// Dialog buttons are cloned from this template; its 200x80 collider is what a pointer
		// press at a button's position hits.
		dialogs.buttonPrefab = Go("DialogButton", prefabs);
		Box(dialogs.buttonPrefab, 200, 80);
		Add<tk2dTextMesh>(dialogs.buttonPrefab.transform, "Label");

		brain = Add<BrainManager>(root, "BrainManager");
		// The bridge controller is a template under prefabs; BrainManager holds it as a prefab
		// reference.
		brain.brainControllerPrefab = Add<BrainBridgeController>(prefabs, "BrainBridgeController");

		// Hooks run last, in this order, with every field above already set; BuildControls
		// precedes the hand-off of controls to the ControlMap.
		BuildUsers();
		BuildStatus();
		BuildControls();
		controlMap.controlComponentPrefabs = controls.ToArray();
		// Activation wakes every component under the root at once.
		scene.SetActive(true);
	}

	// ---- driving the scene as the player and a user do ----

	/// <summary>Runs frames until the screen takes input again: nothing loading, no blocker, inputs
	/// on, the map still.</summary>
	public bool Settle()
	{
		// Waits up to 5 seconds of frames; the extra frame after it runs whatever RunUntil
		// returned, and that result is passed back to the caller.
		tk2dUIManager ui = title.GetComponent<tk2dUIManager>();
		bool settled = FrameLoop.RunUntil(delegate {
			return !componentMap.isLoading && !controlMap.isLoading && !title.blocker.gameObject.activeSelf
				&& ui.InputEnabled && !Holoville.HOTween.HOTween.IsTweening(componentMap.transform);
		}, 5f);
		FrameLoop.RunFrame();
		return settled;
	}

	/// <summary>Logs in a user of that name (folder under persistentDataPath/users), as tapping its tile does.</summary>
	public DirectoryInfo User(string name)
	{
		Settle();
		// CreateDirectory returns the existing folder when it is already there, so logging in
		// twice under one name keeps that user's projects.
		DirectoryInfo user = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "users", name));
		title.LoadUser(user);
		Settle();
		return user;
	}

	/// <summary>Writes a project of the current user in the form Save writes; components and
	/// controls are JSON arrays' contents, with ' for ".</summary>
	public DirectoryInfo Project(string name, string components, string controls = "")
	{
		// Single quotes stand for double quotes and are swapped at write time. Project("A", "")
		// writes
		// {"name":"A","componentMap":{"x":"0","y":"0","scale":"1","components":[]},"controlMap":{...same...}},
		// with coordinates and scale as strings.
		string json = "{'name':'" + name + "','componentMap':{'x':'0','y':'0','scale':'1','components':[" + components
			+ "]},'controlMap':{'x':'0','y':'0','scale':'1','components':[" + controls + "]}}";
		// Reads title.currentUserDirectory, so a user must have been logged in with User
		// beforehand.
		DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(title.currentUserDirectory.FullName, name));
		File.WriteAllText(Path.Combine(dir.FullName, "text.json"), json.Replace('\'', '"'));
		return dir;
	}

	/// <summary>Opens a project as the library does, and waits until it is on the map.</summary>
	public void Open(DirectoryInfo project)
	{
		title.LoadProject(project);
		Settle();
	}

	/// <summary>
	/// Always writes the project "Test", overwriting its text.json on each call.
	/// </summary>
	public void Load(string components, string controls = "")
	{
		Open(Project("Test", components, controls));
	}

	/// <summary>The block of that class on the map (the n-th one in hierarchy order).</summary>
	public T Find<T>(int n = 0) where T : CodeComponent
	{
		// Counts only active blocks in hierarchy order; an n past the last one raises
		// IndexOutOfRangeException.
		return componentMap.GetComponentsInChildren<T>()[n];
	}

	/// <summary>Presses and releases a button, as a tap on it does.</summary>
	public static void Press(tk2dUIItem item)
	{
		// Goes straight to the item without moving the pointer, unlike Tap.
		tk2dUIManager.Press(item, true);
		tk2dUIManager.Press(item, false);
		FrameLoop.RunFrame();
	}

	public static void Mouse(Vector2 at, bool down)
	{
		// Sets the pointer position and left-button state together, then runs one frame so input
		// handlers see the new state.
		Input.mousePosition = at;
		Input.SetMouseButton(0, down);
		FrameLoop.RunFrame();
	}

	/// <summary>Mouse down on what, moves to to over a few frames, holds a moment, lets go.</summary>
	public void Drag(Component what, Vector2 to)
	{
		// The press lands at what's position, then the pointer jumps 30 units right and moves in
		// seven steps including that start. From (0,0) to (300,0) the pointer visits 30, 75, 120,
		// 165, 210, 255 and 300 before holding for 0.6 s and releasing. Unlike DragTile, there is
		// no long hold before moving.
		Settle();
		Vector2 from = what.transform.position;
		Mouse(from, true);
		from = from + new Vector2(30, 0);
		for (int i = 0; i <= 6; i++)
		{
			Mouse(from + (to - from) * (i / 6f), true);
		}
		FrameLoop.RunFor(0.6f);
		Mouse(to, false);
	}

	public void Tap(Component target)
	{
		// Settles first, then one frame with the button down at the target and one with it up,
		// both at the same point.
		Settle();
		Mouse(target.transform.position, true);
		Mouse(target.transform.position, false);
	}

	/// <summary>Drags a new block of that class out of its side-menu pullout (opening the tab first)
	/// and lets go with the pointer at to; returns the block it left on the map.</summary>
	public CodeComponent DropNew(string type, Vector2 to)
	{
		// Matches the class name followed by a space, so "CodeIf" never picks up "CodeIfElse"; the
		// second field of the spec is the tab.
		string tab = null;
		foreach (string spec in BlockTable)
		{
			if (spec.StartsWith(type + " "))
			{
				tab = spec.Split(' ')[1];
			}
		}
		// The snapshot includes inactive blocks, so a hidden block already on the map is not
		// mistaken for the new one.
		List<CodeComponent> before = new List<CodeComponent>(componentMap.gameObject.GetComponentsInChildren<CodeComponent>(true));
		Drag(PulloutItem(tab, type), to);
		// Returns the first block, in hierarchy order, that was not there before the drag, or null
		// if the drop left none.
		foreach (CodeComponent block in componentMap.gameObject.GetComponentsInChildren<CodeComponent>(true))
		{
			if (!before.Contains(block))
			{
				return block;
			}
		}
		return null;
	}

	/// <summary>The side-menu pullout's copy of a block or widget, opening its tab first if needed.</summary>
	public Transform PulloutItem(string tab, string type)
	{
		// Opens the tab only when no pullout is showing or the one showing lacks this type; then
		// it settles and waits 0.5 s more for the menu to finish moving.
		Transform pullout = anchor.Find("PulloutMenu");
		if (pullout == null || pullout.Find("ScrollButton/Container/" + type) == null)
		{
			Press(anchor.Find("SideMenu/" + tab).GetComponent<tk2dUIItem>());
			Settle();
			FrameLoop.RunFor(0.5f);
			pullout = anchor.Find("PulloutMenu");
		}
		return pullout.Find("ScrollButton/Container/" + type);
	}

	/// <summary>Where a block must be dropped so that its connector lands on the target connector.</summary>
	public static Vector2 Onto(Connection own, Connection target)
	{
		// Gives the block-origin position that puts own onto target. If own is at (150,-30) on a
		// block at (100,0), the offset is (50,-30); with target at (400,200) the drop point is
		// (350,230). Drag presses at the block's own position, so this point can be passed to it
		// directly.
		return target.transform.position - (own.transform.position - own.parentComponent.transform.position);
	}

	// ---- builders ----

	public static GameObject Go(string name, Transform parent, float x = 0, float y = 0, float z = 0)
	{
		// localPosition is set after parenting, so x, y and z are relative to parent, or world
		// coordinates when parent is null; scale is reset to one.
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent;
		}
		go.transform.localPosition = new Vector3(x, y, z);
		go.transform.localScale = Vector3.one;
		return go;
	}

	public static T Add<T>(Transform parent, string name, float x = 0, float y = 0, float z = 0) where T : Component
	{
		return Go(name, parent, x, y, z).AddComponent<T>();
	}

	/// <summary>
	/// Adds the sprite on a new child and sets its dimensions to w by h.
	/// </summary>
	public static tk2dSlicedSprite Sliced(Transform parent, string name, float w, float h, float x = 0, float y = 0, float z = 0)
	{
		tk2dSlicedSprite sprite = Add<tk2dSlicedSprite>(parent, name, x, y, z);
		sprite.dimensions = new Vector2(w, h);
		return sprite;
	}

	/// <summary>
	/// The collider is w by h with a depth of 1.
	/// </summary>
	public static BoxCollider Box(GameObject go, float w, float h)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(w, h, 1);
		return box;
	}

	static Component AddOfType(GameObject go, Type type)
	{
		// Calls the generic AddComponent with a type known only at run time, since Block reads the
		// class name from a string.
		return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
	}

	/// <summary>A block: its class on a root with a collider, Base (sprite, and Content/Value with a
	/// text mesh if the class shows a value), SettingsHolder, and its connectors under Connections.</summary>
	CodeComponent Block(string spec, Transform parent)
	{
		// t[0] is the class name looked up in CodeComponent's assembly, t[1] the tab, and the rest
		// are Kinds keys. A block with top or next is a statement (200x60), anything else is a
		// value or logic piece (100x50): "CodeNumberValue Misc plug" gives 100x50.
		string[] t = spec.Split(' ');
		Type type = typeof(CodeComponent).Assembly.GetType(t[0]);
		bool statement = Array.IndexOf(t, "top") > 0 || Array.IndexOf(t, "next") > 0;
		float w = statement ? 200 : 100, h = statement ? 60 : 50;
		GameObject go = Go(t[0], parent);
		CodeComponent block = (CodeComponent)AddOfType(go, type);
		block.connections = new Connection[0];
		Box(go, w, h);
		Transform baseT = Sliced(go.transform, "Base", w, h).transform;
		// A Content/Value/Text display is added only when the class declares its own non-public
		// UpdateValue instead of inheriting CodeComponent's.
		if (type.GetMethod("UpdateValue", BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(CodeComponent))
		{
			Add<tk2dTextMesh>(Sliced(Go("Content", baseT).transform, "Value", w - 20, h - 20).transform, "Text");
		}
		// SettingsHolder sits 150 units beyond the block's right edge: at x 250 for statements and
		// 200 for value pieces.
		Go("SettingsHolder", go.transform, w / 2 + 150, 0);
		Transform holder = Go("Connections", go.transform).transform;
		// Connectors start at index 2, skipping the class name and tab; each becomes a Connection
		// child named after its Kinds key.
		for (int i = 2; i < t.Length; i++)
		{
			object[] k = Kinds[t[i]];
			int y = (int)k[6];
			// When a block has a body, next moves below it: CodeIf and CodeLoop put next at y -90,
			// CodeIfElse at -150, clearing bodyB at -90.
			if (t[i] == "next" && Array.IndexOf(t, "bodyA") > 0)
			{
				y = Array.IndexOf(t, "bodyB") > 0 ? -150 : -90;
			}
			Connection c = Add<Connection>(holder, t[i], (int)k[5], y);
			c.type = (ConnectionType)k[1];
			c.role = (ConnectionRole)k[2];
			c.gender = (ConnectionGender)k[3];
			c.branch = (ConnectionBranch)k[4];
			// Connectors whose first Kinds entry is null (top, plug, plugM, plugF) are built but
			// fill no field; logic, chainM and chainF all write logicConnection.
			if (k[0] != null)
			{
				typeof(CodeComponent).GetField((string)k[0]).SetValue(block, c);
			}
		}
		return block;
	}

	/// <summary>A side-menu container prefab: menu copies (layer 10) of the blocks listed for the tab.</summary>
	GameObject Container(string tab)
	{
		// Menu copies are built fresh, not cloned, and stacked in a column 130 units apart: the
		// first at y -80, the second at -210, the third at -340.
		GameObject container = Go(tab + "Components", prefabs);
		int n = 0;
		foreach (string spec in BlockTable)
		{
			if (spec.Split(' ')[1] == tab)
			{
				CodeComponent menuBlock = Block(spec, container.transform);
				menuBlock.gameObject.layer = 10;
				menuBlock.transform.localPosition = new Vector3(100, -80 - 130 * n++, 0);
				// Links the menu copy to its map prefab by name; the key exists because the
				// constructor fills blocks before calling Container.
				menuBlock.mapPrefab = blocks[menuBlock.name];
			}
		}
		return container;
	}

	/// <summary>A control prefab: its class on a root with a collider and SettingsHolder, plus the
	/// parts given as "path:kind" (kind: text, sprite, sliced, item; an item also gets a collider).</summary>
	public T Control<T>(int numControls, string parts) where T : ControlComponent
	{
		// The root is named after the class and gets a 200-square collider and a SettingsHolder at
		// x 250.
		T control = Add<T>(prefabs, typeof(T).Name);
		control.numControls = numControls;
		Box(control.gameObject, 200, 200);
		Go("SettingsHolder", control.transform, 250, 0);
		// Path segments are reused when they already exist, so "Toggle:item Toggle/Off:sprite"
		// puts Off under the same Toggle object; a kind outside the four cases adds nothing.
		foreach (string part in parts.Split(' '))
		{
			string[] p = part.Split(':');
			Transform t = control.transform;
			foreach (string name in p[0].Split('/'))
			{
				t = t.Find(name) != null ? t.Find(name) : Go(name, t).transform;
			}
			switch (p[1])
			{
				case "text": t.gameObject.AddComponent<tk2dTextMesh>(); break;
				case "sprite": t.gameObject.AddComponent<tk2dSprite>(); break;
				case "sliced": t.gameObject.AddComponent<tk2dSlicedSprite>(); break;
				case "item": t.gameObject.AddComponent<tk2dUIItem>(); Box(t.gameObject, 100, 100); break;
			}
		}
		return control;
	}

	SettingsPopup Popup()
	{
		// The popup and each widget template it clones (dropdown, text entry, option group, option
		// button, slider) are placed under prefabs.
		SettingsPopup popup = Add<SettingsPopup>(prefabs, "SettingsPopup");
		popup.warningIcon = Add<tk2dSprite>(popup.transform, "WarningIcon");
		popup.pointer = Add<tk2dSprite>(popup.transform, "Pointer");
		popup.background = Sliced(popup.transform, "Background", 600, 500);
		popup.closeButton = Add<tk2dUIItem>(popup.transform, "CloseButton");
		popup.titleTextMesh = Add<tk2dTextMesh>(popup.transform, "Title");
		popup.descriptionTextMesh = Add<tk2dTextMesh>(popup.transform, "Description");
		popup.Widgets = Go("Widgets", popup.transform).transform;
		popup.dropDownPrefab = DropdownAt(prefabs, "Dropdown");
		popup.textEntryPrefab = TextEntryAt(prefabs, "TextEntry");

		popup.optionGroupPrefab = Add<OptionGroup>(prefabs, "OptionGroup");
		OptionButton option = popup.optionGroupPrefab.optionButtonPrefab = Add<OptionButton>(prefabs, "OptionButton");
		Box(option.gameObject, 100, 80);
		option.dot = Add<tk2dSprite>(option.transform, "Dot").gameObject;
		option.label = Add<tk2dTextMesh>(option.transform, "Label", 60, 0);

		Slider slider = popup.sliderPrefab = Add<Slider>(prefabs, "Slider");
		Add<tk2dClippedSprite>(Go("Base", slider.transform).AddComponent<tk2dSprite>().transform, "Fill");
		tk2dUIItem knob = Add<tk2dUIItem>(slider.transform, "Knob");
		knob.gameObject.AddComponent<tk2dSprite>();
		Add<tk2dSprite>(knob.transform, "Border");
		Add<tk2dTextMesh>(Go("TextBox", slider.transform, 300, -80).transform, "Text");
		return popup;
	}

	Dropdown DropdownAt(Transform parent, string name)
	{
		Dropdown dropdown = Add<Dropdown>(parent, name);
		dropdown.valueBox = Add<tk2dUIItem>(dropdown.transform, "ValueBox");
		Sliced(dropdown.valueBox.transform, "Background", 110, 60);
		dropdown.valueText = Add<tk2dTextMesh>(dropdown.transform, "ValueText", 20, 0);
		dropdown.list = Go("List", dropdown.transform);
		tk2dUIScrollableArea scroll = dropdown.scrollableArea = Add<tk2dUIScrollableArea>(dropdown.list.transform, "ScrollArea");
		Box(scroll.gameObject, 110, 70);
		Sliced(scroll.transform, "ListBackground", 110, 70);
		scroll.contentContainer = Go("Content", scroll.transform);
		scroll.scrollBar = Add<tk2dUIScrollbar>(scroll.transform, "ScrollBar");
		scroll.scrollBar.thumbTransform = Sliced(scroll.scrollBar.transform, "Thumb", 20, 65).transform;
		// The first DropdownAt call creates the ListItem template under prefabs; each later call
		// reuses it, so all dropdowns share one.
		ListItem item = prefabs.Find("ListItem") != null ? prefabs.Find("ListItem").GetComponent<ListItem>() : null;
		if (item == null)
		{
			item = Add<ListItem>(prefabs, "ListItem");
			item.textMesh = Add<tk2dTextMesh>(item.transform, "Text", 20, 0);
			item.highlight = Sliced(item.transform, "Highlight", 110, 70);
		}
		dropdown.listItemPrefab = item;
		return dropdown;
	}

	TextEntry TextEntryAt(Transform parent, string name)
	{
		TextEntry entry = Add<TextEntry>(parent, name);
		entry.labelMesh = Add<tk2dTextMesh>(entry.transform, "Label");
		entry.textInput = Add<tk2dUITextInput>(entry.transform, "Input");
		// The input's collider matches its 460x60 background, so a press anywhere on the field
		// hits it.
		Box(entry.textInput.gameObject, 460, 60);
		entry.inputBackground = Sliced(entry.transform, "InputBackground", 460, 60);
		return entry;
	}

	/// <summary>A user or library tile prefab (both classes name their parts alike).</summary>
	T Tile<T>() where T : tk2dUIItem
	{
		// Sets fields by name through reflection, so both tile classes need public instance fields
		// with these names. The title child is named "Title", which is the path Title reads back
		// when Tiles lists a page; the sprite children are named after their fields.
		T tile = Add<T>(prefabs, typeof(T).Name);
		Box(tile.gameObject, 500, 500);
		typeof(T).GetField("titleTextMesh").SetValue(tile, Add<tk2dTextMesh>(tile.transform, "Title"));
		foreach (string part in new string[] { "backSprite", "backDownSprite", "iconSprite", "outline" })
		{
			typeof(T).GetField(part).SetValue(tile, Add<tk2dSprite>(tile.transform, part));
		}
		typeof(T).GetField("drag").SetValue(tile, Go("Drag", tile.transform).transform);
		return tile;
	}

	/// <summary>The status tray with what its Awake/Start/Update reach; its Tab joins the menu buttons.</summary>
	StatusTray Tray(Transform ui, List<tk2dUIItem> buttons)
	{
		// Reads the title field; through TrayFor that field is never set, so the tray's
		// titleManager stays null there.
		StatusTray tray = Add<StatusTray>(ui, "StatusTray", 0, -768, 10);
		tray.UICamera = ui.GetComponent<tk2dCamera>();
		tray.titleManager = title;
		tk2dUIItem tab = Add<tk2dUIItem>(tray.transform, "Tab", 0, 40);
		Add<tk2dTextMesh>(tab.transform, "TabText");
		// The tray's Tab joins the caller's list; TrayFor passes a fresh list that nothing else
		// reads.
		buttons.Add(tab);
		tray.background = Go("Background", tray.transform).transform;
		tray.connectionColumn = Sliced(tray.transform, "ConnectionColumn", 340, 300);
		tray.messagesColumn = Go("MessagesColumn", tray.transform, 342, 0).transform;
		tray.messagesColumnTitle = Go("Title", tray.messagesColumn).transform;
		Transform scroll = Go("ScrollableArea", tray.messagesColumn).transform;
		scroll.gameObject.AddComponent<BoxCollider>();
		tray.statusMessage = scroll.gameObject.AddComponent<StatusMessage>();
		tray.statusMessage.scrollArea = scroll.gameObject.AddComponent<tk2dUIScrollableArea>();
		tray.statusMessage.messagesText = Add<tk2dTextMesh>(Go("Content", scroll).transform, "Body");
		Sliced(scroll, "ListBackground", 800, 240);
		Add<tk2dUIMask>(scroll, "MaskTop");
		Add<tk2dUIMask>(scroll, "MaskBottom");
		Go("ScrollBar", scroll);
		tray.sensorsColumn = Sliced(tray.transform, "SensorsColumn", 300, 300);
		tray.downloadColumn = Sliced(tray.transform, "DownloadColumn", 340, 300);
		tray.statusDebug = Add<tk2dTextMesh>(tray.connectionColumn.transform, "StatusDebug");
		tray.connectedIcon = Add<tk2dSprite>(tray.connectionColumn.transform, "ConnectedIcon").gameObject;
		tray.connectedIcon.AddComponent<tk2dUIItem>();
		tray.connectingIcon = Add<tk2dSprite>(tray.connectionColumn.transform, "ConnectingIcon").gameObject;
		tray.brainButton = Add<tk2dUIItem>(tray.connectionColumn.transform, "BrainButton");
		tray.brainButtonLabel = Add<tk2dTextMesh>(tray.brainButton.transform, "Label");
		// Eight sensor fields, named Sensor0 to Sensor7.
		tray.sensorFields = new SensorField[8];
		for (int i = 0; i < 8; i++)
		{
			SensorField field = tray.sensorFields[i] = Add<SensorField>(tray.sensorsColumn.transform, "Sensor" + i);
			field.labelTextMesh = Add<tk2dTextMesh>(field.transform, "Label");
			field.valueTextMesh = Add<tk2dTextMesh>(field.transform, "Value");
		}
		tray.uploadStates = new GameObject[5];
		for (int i = 0; i < 5; i++)
		{
			// Each state object is named by casting its index to StatusTray.UploadState; an index
			// with no enum member would take its number as its name.
			tray.uploadStates[i] = Go(((StatusTray.UploadState)i).ToString(), tray.downloadColumn.transform);
		}
		// The compile, start and stop buttons all sit under upload state 1, and the progress bar
		// under state 3.
		tray.compileButton = Add<tk2dUIItem>(tray.uploadStates[1].transform, "CompileButton");
		tray.startButton = Add<tk2dUIItem>(tray.uploadStates[1].transform, "StartButton");
		tray.stopButton = Add<tk2dUIItem>(tray.uploadStates[1].transform, "StopButton");
		tray.progressBar = Add<ProgressBar>(tray.uploadStates[3].transform, "ProgressBar");
		tray.progressBar.tray = Sliced(tray.progressBar.transform, "Tray", 300, 20);
		// The bar starts with zero width inside its 300-wide tray.
		tray.progressBar.bar = Sliced(tray.progressBar.transform, "Bar", 0, 20);
		tray.runBar = Sliced(tray.transform, "RunBar", 2048, 10);
		tray.blocker = Sliced(tray.transform, "Blocker", 4096, 4096);
		tray.selectBrainDialog = Add<SelectBrainDialog>(tray.transform, "SelectBrainDialog");
		tray.selectBrainDialog.brainDropdown = DropdownAt(tray.selectBrainDialog.transform, "BrainDropdown");
		tray.selectBrainDialog.yesButton = Add<tk2dUIItem>(tray.selectBrainDialog.transform, "Yes");
		tray.selectBrainDialog.noButton = Add<tk2dUIItem>(tray.selectBrainDialog.transform, "No");
		return tray;
	}
}
