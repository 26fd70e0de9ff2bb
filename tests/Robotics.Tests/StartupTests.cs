/*
 * Walks the start-up scene chain and the scenes around it by building each scene's objects only
 * after the code has switched Application.loadedLevelName to it, then pumping frames. SplashScene
 * and CortexScene assemble the objects those scenes' controllers expect. The tests then check
 * scene names, fades, saved profile values, the status log and BrainManager's handlers. Dispose
 * resets the static useDevCompiler flag, which the Cortex test toggles, before the base teardown.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The scenes other than Title: the start-up (Start, Init, Splash, Loading), the player profile,
/// the sounds, and the Cortex debug screen. No scenes exist, so each test builds a scene's objects
/// when the code loads it, as the player would.
/// </summary>
public class StartupTests : SceneTest
{
	public override void Dispose()
	{
		// The Cortex test flips this static option; resetting it here keeps later tests on the
		// normal compiler even if that test stops midway.
		BrainManager.useDevCompiler = false;
		base.Dispose();
	}

	static GameObject Go(string name)
	{
		return TitleScene.Go(name, null);
	}

	/// <summary>The Splash scene: MainController (one fade sprite, opaque, and the splash) and the
	/// SoundManager, with no clips: none are shipped.</summary>
	static MainController SplashScene(float showTime)
	{
		MainController main = Go("MainController").AddComponent<MainController>();
		// FadedIn looks only at fades[0], so one sprite is enough; the sliced fades are given as
		// an empty array.
		main.fades = new tk2dSprite[] { TitleScene.Add<tk2dSprite>(main.transform, "Fade") };
		main.slicefades = new tk2dSlicedSprite[0];
		main.splash = Go("Splash").AddComponent<Splash>();
		main.splash.showTime = showTime;
		Go("SoundManager").AddComponent<SoundManager>();
		return main;
	}

	static bool FadedIn(MainController main)
	{
		// Both must hold: the cover is hidden and its alpha is exactly 0.
		return !main.fades[0].gameObject.activeSelf && main.fades[0].color.a == 0;
	}

	[Fact]
	public void StartUpGoesThroughInitAndSplashToTitleAndThroughLoadingOnward()
	{
		Go("GoToInit").AddComponent<GoToInit>();
		// One frame lets GoToInit run and switch the level name to Init.
		FrameLoop.RunFrame();
		Assert.Equal("Init", Application.loadedLevelName);

		// Init's objects are built only now that the level name says Init, as the scene would load
		// them.
		InitController init = Go("InitController").AddComponent<InitController>();
		init.cam = init.gameObject.AddComponent<tk2dCamera>();
		Go("SaveManager").AddComponent<SaveManager>();
		FrameLoop.RunFrame();
		Assert.Equal("Splash", Application.loadedLevelName);
		// With no saved prefs, slot 0 gets the default name.
		Assert.Equal("Not Logged In", SaveManager.PlayerSlots[0].Name);

		MainController main = SplashScene(0.5f);
		// showTime is half a second, so within three seconds the fade-in ends and the splash moves
		// on to Title.
		Assert.True(RunUntil(() => FadedIn(main), 3));
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 3));
		Assert.Equal("Title", MainController.loadedScene);
		// Unity's == treats a destroyed component as null, so this checks that the splash object
		// is gone.
		Assert.True(main.splash == null);
		Assert.True(RunUntil(() => FadedIn(main), 3));

		// Title's TitleUIManager clears firstLoad; from there a scene change goes through Loading.
		main.firstLoad = false;
		main.FadeOutToScene("Cortex");
		// With firstLoad cleared the change stops at Loading; LoadingController is added only then
		// and carries on to Cortex.
		Assert.True(RunUntil(() => Application.loadedLevelName == "Loading", 3));
		Go("LoadingController").AddComponent<LoadingController>();
		Assert.True(RunUntil(() => Application.loadedLevelName == "Cortex", 3));
		Assert.Equal("Cortex", MainController.loadedScene);
		Assert.True(RunUntil(() => FadedIn(main), 3));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ProfileSavedThroughCryptoPlayerPrefsLoadsOnTheNextStart()
	{
		Go("SaveManager").AddComponent<SaveManager>();
		FrameLoop.RunFrame();
		SaveManager.Save(0, SaveManager.SAVE_NAME, "Ann");
		SaveManager.Save(0, SaveManager.SAVE_MUID, 42);

		// The next start reads only what reached the prefs file.
		FrameLoop.Reset();
		// Clearing the static slots makes the second SaveManager read its profile from disk
		// instead of reusing what is in memory.
		SaveManager.PlayerSlots = null;
		// Copying the files into a new directory and pointing persistentDataPath there gives the
		// next start a path holding only those files.
		string next = Directory.CreateDirectory(Path.Combine(dataPath, "next")).FullName;
		foreach (string file in Directory.GetFiles(dataPath))
			File.Copy(file, Path.Combine(next, Path.GetFileName(file)));
		Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, next);
		Go("SaveManager").AddComponent<SaveManager>();
		FrameLoop.RunFrame();
		Assert.Equal("Ann", SaveManager.PlayerSlots[0].Name);
		Assert.Equal(42, SaveManager.PlayerSlots[0].MUID);
		// Only name and id were saved; Tutorial reads back as the string "false".
		Assert.Equal("false", SaveManager.PlayerSlots[0].Tutorial);
		Assert.Equal("Splash", Application.loadedLevelName);

		// In the editor every start makes a fresh profile.
		Application.platform = RuntimePlatform.OSXEditor;
		Go("SaveManager").AddComponent<SaveManager>();
		FrameLoop.RunFrame();
		Assert.Equal("Not Logged In", SaveManager.PlayerSlots[0].Name);
		// The fresh profile is also written under the slot-0 name key, replacing "Ann".
		Assert.Equal("Not Logged In", CryptoPlayerPrefs.GetString("Name-Slot-0"));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void SoundManagerStartsWithNoClipsAndAFadeOutStopsTheVoiceOver()
	{
		// A 1000-second showTime keeps the splash from moving on during the test.
		MainController main = SplashScene(1000);
		FrameLoop.RunFrame();
		SoundManager sounds = main.soundManager;
		Assert.Same(SoundManager.Instance, sounds);
		Assert.Empty(SoundManager.music);
		Assert.Empty(SoundManager.sfx);
		// With no clips the VoiceOver/All holder has no children.
		Assert.Equal(0, sounds.transform.Find("VoiceOver/All").childCount);
		Assert.NotNull(sounds.GetComponent<AudioListener>());
		bool faded = false;
		main.OnFadeOutCallback += () => faded = true;
		// The wait watches the lambda added to OnFadeOutCallback, which runs when the fade-out
		// ends.
		main.FadeOut();
		Assert.True(RunUntil(() => faded, 3));
		Assert.Empty(FrameLoop.Errors);
	}

	/// <summary>The Cortex debug screen: its manager with the buttons its click switch names, the
	/// Use Dev Compiler option, a status tray in debug mode, and BrainManager; its default program
	/// is the sketch "void setup() {}\nvoid loop() {}" as Intel HEX.</summary>
	static CortexUIManager CortexScene(string logServer)
	{
		// The root starts inactive so no component's Awake or OnEnable runs until every field
		// below is assigned; SetActive(true) at the end starts them together.
		GameObject scene = Go("Cortex");
		scene.SetActive(false);
		Transform prefabs = Go("Prefabs").transform;
		// Kept inactive, so the bridge controller placed under it does not start on its own.
		prefabs.gameObject.SetActive(false);
		Transform ui = TitleScene.Add<tk2dCamera>(scene.transform, "UICamera").transform;
		ui.gameObject.AddComponent<Camera>();
		CortexUIManager cortex = TitleScene.Add<CortexUIManager>(scene.transform, "CortexUIManager");
		cortex.version = "1.0";
		cortex.versionText = TitleScene.Add<tk2dTextMesh>(ui, "Version");
		cortex.cortexButton = TitleScene.Add<tk2dUIItem>(ui, "CortexButton");
		foreach (string button in new string[] { "Connect", "Disconnect", "Copy Log", "Upload Default" })
			TitleScene.Add<tk2dUIItem>(ui, button);
		cortex.devCompilerButton = TitleScene.Add<OptionButton>(ui, "DevCompiler");
		TitleScene.Box(cortex.devCompilerButton.gameObject, 100, 80);
		TitleScene.Add<tk2dSprite>(TitleScene.Go("Accessory", cortex.devCompilerButton.transform).transform, "Icon"); // dot left unassigned
		cortex.devCompilerButton.label = TitleScene.Add<tk2dTextMesh>(cortex.devCompilerButton.transform, "Label");
		cortex.hexDefault = new TextAsset();
		// The default program is filled through reflection on the text property rather than by
		// assignment.
		typeof(TextAsset).GetProperty("text").SetValue(cortex.hexDefault, ":10000000766F69642073657475702829207B7D0A7A\n:0E001000766F6964206C6F6F702829207B7DED\n:00000001FF\n");
		cortex.statusTray = TitleScene.TrayFor(ui, prefabs);
		cortex.statusTray.debugMode = true;
		BrainManager brain = TitleScene.Add<BrainManager>(scene.transform, "BrainManager");
		brain.brainControllerPrefab = TitleScene.Add<BrainBridgeController>(prefabs, "BrainBridgeController");
		// Each bridge controller built from this prefab is expected to hand this URL to its
		// RemoteLogger, checked after Connect.
		brain.brainControllerPrefab.debugLogServerUrl = logServer;
		scene.SetActive(true);
		return cortex;
	}

	static void Press(string button)
	{
		TitleScene.Press(GameObject.Find(button).GetComponent<tk2dUIItem>());
	}

	[Fact]
	public void CortexScreenConnectsUploadsItsDefaultCopiesTheLogAndGoesBack()
	{
		SplashScene(1000); // MainController stays from the start-up
		// A free port with nothing bound gives a URL to compare without any server answering.
		string logServer = "http://127.0.0.1:" + CompileServer.FreePort();
		CortexUIManager cortex = CortexScene(logServer);
		FrameLoop.RunFrame();
		Assert.Equal("v 1.0", cortex.versionText.text);
		BrainManager brain = BrainManager.Instance;
		Func<bool> linked = () => brain.GetBridgeState() == Stk500Helpers.ProtocolState.LINKED;

		Press("Connect");
		Assert.True(RunUntil(linked, 10));
		Assert.Equal(logServer, GameObject.Find("BrainBridgeController").GetComponentInChildren<RemoteLogger>().serverUrl);

		Press("Upload Default");
		// Both WRITING and the return to LINKED are awaited so the flash read sees the finished
		// write.
		Assert.True(RunUntil(() => brain.GetBridgeState() == Stk500Helpers.ProtocolState.WRITING, 10));
		Assert.True(RunUntil(linked, 10));
		// The sketch is 30 characters (15, a newline, 14), so those first 30 bytes of flash must
		// match it.
		Assert.Equal("void setup() {}\nvoid loop() {}", Encoding.ASCII.GetString(BluetoothPlugin.Board.ReadFlash(0, 30)));

		Press("Disconnect");
		Assert.True(RunUntil(() => brain.GetBridgeState() == Stk500Helpers.ProtocolState.DISCONNECTED, 10));

		Press("Copy Log");
		// The tray's message text, one status per line, is what Copy Log puts on the clipboard.
		string log = cortex.statusTray.statusMessage.messagesText.text;
		Assert.Equal(log, UniPasteBoard.GetClipBoardString());
		Assert.Equal(new[] { "Creating Bridge Controller", "Connect Brain", "Searching For Brain", "Connected To Brain", "Upload Default Program",
			"Uploading to Brain.", "Preparing For Upload", "Writing To Brain", "Connected To Brain", "Disconnect Brain", "Searching For Brain" }, log.Split('\n'));

		TitleScene.Press(cortex.devCompilerButton);
		// The first press sets the static flag and shows the dot; the second clears the flag.
		Assert.True(BrainManager.useDevCompiler && cortex.devCompilerButton.dot.activeSelf);
		TitleScene.Press(cortex.devCompilerButton);
		Assert.False(BrainManager.useDevCompiler);

		TitleScene.Press(cortex.cortexButton);
		// Going back goes through Loading to Title, like the onward path in the start-up test.
		Assert.True(RunUntil(() => Application.loadedLevelName == "Loading", 3));
		Go("LoadingController").AddComponent<LoadingController>();
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 3));

		// The tray goes with the screen; BrainManager keeps none of its handlers.
		UnityEngine.Object.Destroy(cortex.statusTray.gameObject);
		// One frame lets the destroy take effect before the handlers are checked.
		FrameLoop.RunFrame();
		// All five BrainManager callbacks must be null once the tray is gone.
		Assert.True(brain.OnMessage == null && brain.OnCompileSuccess == null && brain.OnCompileFail == null && brain.OnUploadProgress == null && brain.OnUploadComplete == null);
		Assert.Empty(FrameLoop.Errors);
	}
}
