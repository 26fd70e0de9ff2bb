/*
 * Drives a TitleScene through its users browser, library browser, trash can, save view and message
 * dialogs with simulated taps, drags, mouse moves and frame steps, then checks both the scene's
 * fields and the folders and settings files left under dataPath. Each test builds a fresh scene
 * into the shared field s. SaveAs and Saved use that field, so they work only after a test has set
 * it, and Saved also needs the Tester user. Every test ends by asserting that FrameLoop recorded
 * no errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Before a project opens: the users browser, new users, logging in and out, the library, deleting
/// by the trash can, old programs, the save panel and the message dialog.
/// </summary>
public class UsersLibraryTests : SceneTest
{
	/// <summary>
	/// The scene under test. It is replaced at the start of each test, and twice in the old
	/// programs test, once after FrameLoop.Reset.
	/// </summary>
	TitleScene s;

	/// <summary>
	/// With the default empty path, Path.Combine skips the empty part and returns the users folder
	/// itself. This exact form matters where it is compared with Directory.GetDirectories output.
	/// </summary>
	string Users(string path = "")
	{
		return Path.Combine(dataPath, "users", path);
	}

	/// <summary>
	/// Reads the user's settings file and parses it. File.ReadAllText throws if the file is
	/// missing, so each call also checks that the scene wrote it.
	/// </summary>
	static JSONNode Settings(string userDir)
	{
		return JSON.Parse(File.ReadAllText(Path.Combine(userDir, ".user_settings.json")));
	}

	/// <summary>
	/// A program with only a main block whose main connection is an end block. After opening such a
	/// project, a CodeEnd can be found in the scene.
	/// </summary>
	static string MainEnd()
	{
		return "{'type':'CodeMain','mainProcConn':{'type':'CodeEnd'}}";
	}

	[Fact]
	public void NewUserWithAFreeLettersOnlyNameAndAColourIsMadeAndLoggedIn()
	{
		s = new TitleScene();
		NewUserDialog dialog = s.usersBrowser.newUserDialog;
		TitleScene.TapTile(TitleScene.Tile(s.usersBrowser, "New User ..."));
		FrameLoop.RunFor(0.6f);
		TitleScene.Press(dialog.yesButton);
		Assert.Equal("Enter a name.", dialog.nameError.text);

		// The name is typed as "bob7" but saved as "Bob", so the digit is dropped and the first
		// letter is capitalised. The later "bob" then clashes with Bob.
		dialog.nameEntry.textInput.Text = "bob7";
		// Each typed name is followed by one frame before any button is pressed.
		FrameLoop.RunFrame();
		TitleScene.Press(dialog.colorDropdown.valueBox);
		TitleScene.Press(Array.Find(dialog.colorDropdown.GetComponentsInChildren<ListItem>(), item => item.data.label == "Pink"));
		TitleScene.Press(dialog.yesButton);
		s.Settle();
		JSONNode settings = Settings(Users("Bob"));
		Assert.Equal("Bob", (string)settings["name"]);
		Assert.Equal("Pink", (string)settings["color"]);
		Assert.Equal(Users("Bob"), s.title.currentUserDirectory.FullName);
		Assert.Equal("Bob", s.title.usersButton.userLabel.text);
		Assert.True(s.libraryBrowser.gameObject.activeSelf);

		s.Menu("Users");
		TitleScene.TapTile(TitleScene.Tile(s.usersBrowser, "New User ..."));
		FrameLoop.RunFor(0.6f);
		dialog.nameEntry.textInput.Text = "bob";
		FrameLoop.RunFrame();
		TitleScene.Press(dialog.yesButton);
		Assert.Equal("Bob already exists.", dialog.nameError.text);
		// Choosing Users from the menu logs out, so no user is current while the dialog refuses
		// the clash. Assert.Single confirms that no second folder was made.
		Assert.Null(s.title.currentUserDirectory);
		Assert.Single(Directory.GetDirectories(Users()));

		// The reopened dialog forgot Pink: a user made without choosing is Orange.
		dialog.nameEntry.textInput.Text = "ann";
		FrameLoop.RunFrame();
		TitleScene.Press(dialog.yesButton);
		s.Settle();
		Assert.Equal("Orange", (string)Settings(Users("Ann"))["color"]);
		Assert.Equal("Ann", s.title.currentUserDirectory.Name);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ChoosingAUserLoadsItsSettingsAndUsersLogsOutAskingWhenTheProjectChanged()
	{
		// The folder has no settings file. Choosing it writes one with the folder's name and Blue,
		// unlike the Orange that the new user dialog defaults to.
		Directory.CreateDirectory(Users("Bob"));
		s = new TitleScene();
		TitleScene.TapTile(TitleScene.Tile(s.usersBrowser, "Bob"));
		s.Settle();
		Assert.Equal("Blue", (string)Settings(Users("Bob"))["color"]);
		Assert.Equal("Bob", (string)s.title.currentUserSettings["name"]);
		Assert.True(s.libraryBrowser.gameObject.activeSelf && !s.usersBrowser.gameObject.activeSelf);
		s.Menu("Users");
		Assert.Null(s.title.currentUserDirectory);
		Assert.Equal("", s.title.usersButton.userLabel.text);

		TitleScene.TapTile(TitleScene.Tile(s.usersBrowser, "Bob"));
		s.Settle();
		TitleScene.TapTile(TitleScene.Tile(s.libraryBrowser, "New ..."));
		s.Settle();
		// Dropping a block changes the project, so Users now asks first. No keeps the user and the
		// component map. Yes logs out and returns to the users browser.
		s.DropNew("CodeBeep", new Vector2(400, -200));
		s.Menu("Users");
		Assert.Equal("Would you like to logout? Your progress will be lost.", s.dialogs.messageText.text);
		s.Answer("No");
		Assert.Equal("Bob", s.title.currentUserDirectory.Name);
		Assert.True(s.componentMap.gameObject.activeInHierarchy);
		s.Menu("Users");
		s.Answer("Yes");
		s.Settle();
		Assert.Null(s.title.currentUserDirectory);
		Assert.True(s.usersBrowser.gameObject.activeSelf && !s.componentMap.gameObject.activeInHierarchy);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void AUserOrProjectDroppedOnTheTrashGoesWithItsFolderOnYesAndStaysOnNo()
	{
		// The folders are empty. Each drop on the can opens its dialog: No leaves the folder, and
		// Yes deletes it and removes its tile.
		Directory.CreateDirectory(Users("Ann"));
		Directory.CreateDirectory(Users("Bob/Trip"));
		Directory.CreateDirectory(Users("Bob/Walk"));
		s = new TitleScene();
		TitleScene.DragTile(TitleScene.Tile(s.usersBrowser, "Ann"), s.trashCan.transform.position);
		Assert.True(s.trashCan.dialog.gameObject.activeSelf);
		TitleScene.Press(s.trashCan.noButton);
		Assert.True(Directory.Exists(Users("Ann")));
		TitleScene.DragTile(TitleScene.Tile(s.usersBrowser, "Ann"), s.trashCan.transform.position);
		TitleScene.Press(s.trashCan.yesButton);
		Assert.False(Directory.Exists(Users("Ann")));
		Assert.Equal(new List<string> { "New User ...", "Bob" }, TitleScene.Page(s.usersBrowser));

		TitleScene.TapTile(TitleScene.Tile(s.usersBrowser, "Bob"));
		s.Settle();
		TitleScene.DragTile(TitleScene.Tile(s.libraryBrowser, "Trip"), s.trashCan.transform.position);
		TitleScene.Press(s.trashCan.noButton);
		Assert.True(Directory.Exists(Users("Bob/Trip")));
		TitleScene.DragTile(TitleScene.Tile(s.libraryBrowser, "Trip"), s.trashCan.transform.position);
		TitleScene.Press(s.trashCan.yesButton);
		Assert.False(Directory.Exists(Users("Bob/Trip")));
		// Only the first three tiles are checked. Right after the remaining project come the
		// examples, starting with Accelerometer.
		Assert.Equal(new List<string> { "New ...", "Walk", "Accelerometer" }, TitleScene.Page(s.libraryBrowser).GetRange(0, 3));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void LibraryShowsNewThenProjectsByNameThenExamplesSixToAPageAndOpensTheOneChosen()
	{
		// The folders are created as c, b, A, but the library lists them as A, b, c, so creation
		// order does not decide the order.
		foreach (string name in new string[] { "c", "b", "A" })
		{
			Directory.CreateDirectory(Users("Tester/" + name));
		}
		s = new TitleScene();
		s.User("Tester");
		s.Project("b", MainEnd());
		// The first page holds New, the three projects and two examples, six tiles in all. The
		// next pages hold six and then three examples. Prev is hidden on the first page and Next
		// on the last.
		Assert.Equal(new List<string> { "New ...", "A", "b", "c", "Accelerometer", "Infrared" }, TitleScene.Page(s.libraryBrowser));
		Assert.False(s.libraryBrowser.prevButton.gameObject.activeSelf);
		TitleScene.Press(s.libraryBrowser.nextButton);
		Assert.Equal(new List<string> { "Joystick", "Light Sensor Slot B", "Procedures", "Repeat", "Reverse Motors", "Run Motors" }, TitleScene.Page(s.libraryBrowser));
		TitleScene.Press(s.libraryBrowser.nextButton);
		Assert.Equal(new List<string> { "Set Power", "Touch Sensor LED", "Ultrasonic" }, TitleScene.Page(s.libraryBrowser));
		Assert.False(s.libraryBrowser.nextButton.gameObject.activeSelf);

		TitleScene.Press(s.libraryBrowser.prevButton);
		TitleScene.Page(s.libraryBrowser);
		TitleScene.Press(s.libraryBrowser.prevButton);
		// Two Prev presses return to the first page. Tapping b opens it with b as both save name
		// and title.
		TitleScene.TapTile(TitleScene.Tile(s.libraryBrowser, "b"));
		s.Settle();
		Assert.Equal("b", s.saveView.saveName);
		Assert.Equal("b", s.codeView.titleText.text);
		Assert.NotNull(s.Find<CodeEnd>());
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void OldProgramsMoveIntoTheirOwnUserAndANameAlreadyThereStays()
	{
		// A folder lying directly in dataPath is moved, with its files, into users/Old Programs.
		// Afterwards users is the only folder left in dataPath, and the new user gets Green.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dataPath, "Trip")).FullName, "text.json"), "1");
		Directory.CreateDirectory(Path.Combine(dataPath, "Walk"));
		s = new TitleScene();
		Assert.Equal("1", File.ReadAllText(Users("Old Programs/Trip/text.json")));
		Assert.True(Directory.Exists(Users("Old Programs/Walk")));
		Assert.Equal(new string[] { Users() }, Directory.GetDirectories(dataPath));
		JSONNode settings = Settings(Users("Old Programs"));
		Assert.Equal("Old Programs", (string)settings["name"]);
		Assert.Equal("Green", (string)settings["color"]);
		Assert.Equal(new List<string> { "New User ...", "Old Programs" }, TitleScene.Page(s.usersBrowser));

		FrameLoop.Reset();
		// Trip already exists under Old Programs, so this stray Trip stays in dataPath and the
		// moved copy keeps "1". The new Run folder still moves in.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dataPath, "Trip")).FullName, "text.json"), "2");
		Directory.CreateDirectory(Path.Combine(dataPath, "Run"));
		s = new TitleScene();
		Assert.Equal("1", File.ReadAllText(Users("Old Programs/Trip/text.json")));
		Assert.True(Directory.Exists(Users("Old Programs/Run")) && Directory.Exists(Users("Old Programs/Walk")));
		Assert.True(Directory.Exists(Path.Combine(dataPath, "Trip")));
		Assert.Empty(FrameLoop.Errors);
	}

	/// <summary>Types a name on the Save As page and presses its Save.</summary>
	void SaveAs(string name)
	{
		s.Menu("Save");
		TitleScene.Press(s.saveView.saveSaveAsButton);
		s.saveView.nameEntry.textInput.Text = name;
		FrameLoop.RunFrame();
		TitleScene.Press(s.saveView.saveAsSaveButton);
	}

	/// <summary>
	/// Reads a Tester project's saved text and throws if it is not there.
	/// </summary>
	string Saved(string project)
	{
		return File.ReadAllText(Users("Tester/" + project + "/text.json"));
	}

	[Fact]
	public void SaveOverwritesTheOpenProjectAndSaveAsTakesOnlyAFreeName()
	{
		s = new TitleScene();
		s.User("Tester");
		s.Open(s.Project("Trip", MainEnd()));
		s.DropNew("CodeBeep", new Vector2(400, -200));
		s.Menu("Save");
		Assert.Equal("Trip", s.saveView.projectTitle.text);
		// Save writes over the open project, clears projectHasChanged and closes the save view.
		TitleScene.Press(s.saveView.saveSaveButton);
		s.Settle();
		Assert.Contains("CodeBeep", Saved("Trip"));
		Assert.False(s.title.projectHasChanged || s.saveView.isOpen);

		SaveAs("Walk");
		s.Settle();
		// The Save As copy equals Trip's text with every "Trip" replaced by "Walk". saveName
		// becomes Walk, so Walk is now the project that Save writes to.
		Assert.Equal(Saved("Trip").Replace("Trip", "Walk"), Saved("Walk"));
		Assert.Equal("Walk", s.saveView.saveName);

		s.DropNew("CodeLightOn", new Vector2(400, -500));
		string trip = Saved("Trip");
		// Trip already exists, so the message appears and Continue writes nothing. Trip keeps its
		// old text, Walk lacks the new block, and the project stays changed.
		SaveAs("Trip");
		Assert.Equal("There is already a project with this name. Please choose another name.", s.dialogs.messageText.text);
		s.Answer("Continue");
		Assert.Equal(trip, Saved("Trip"));
		Assert.DoesNotContain("CodeLightOn", Saved("Walk"));
		Assert.True(s.title.projectHasChanged);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void AfterARefusedSaveAsNameSaveStillSavesTheOpenProject()
	{
		s = new TitleScene();
		s.User("Tester");
		// Other's text is read before any saving so it can be compared afterwards.
		string other = File.ReadAllText(Path.Combine(s.Project("Other", MainEnd()).FullName, "text.json"));
		s.Open(s.Project("Trip", MainEnd()));
		s.DropNew("CodeBeep", new Vector2(400, -200));
		SaveAs("Other");
		s.Answer("Continue");
		// After the refused name, cancelling the Save As page and waiting leaves Trip as the
		// target. Save then writes Trip and leaves Other untouched.
		TitleScene.Press(s.saveView.saveAsCancelButton);
		FrameLoop.RunFor(0.5f);
		Assert.Equal("Trip", s.saveView.projectTitle.text);
		TitleScene.Press(s.saveView.saveSaveButton);
		Assert.Equal(other, Saved("Other"));
		Assert.Contains("CodeBeep", Saved("Trip"));
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ADialogShowsItsButtonsAnswersOnceWithTheButtonNameAndTheNextWaitsForIt()
	{
		s = new TitleScene();
		s.Settle();
		List<string> answers = new List<string>();
		// Answers are collected through the static callback. The finally block detaches it even
		// when an assert fails, so later tests do not feed this list.
		ULSUIManager.DialogButtonCallback answer = answers.Add;
		ULSUIManager.OnDialogButtonCallback += answer;
		try
		{
			// Each button spec is split at its last hyphen into label and button name. For
			// example, "Keep-it-Yes" becomes the button Yes labelled "Keep-it".
			ULSUIManager.ShowDialog("Keep it?", new string[] { "Not now-No", "Keep-it-Yes" });
			// Shown while the first dialog is still open, this one waits: the message text stays
			// "Keep it?".
			ULSUIManager.ShowDialog("Second", new string[] { "OK-OK" });
			Assert.True(s.dialogs.dialog.gameObject.activeSelf && ULSInput.CaptureInputs);
			Assert.Equal("Keep it?", s.dialogs.messageText.text);
			Transform buttons = s.dialogs.dialog.Find("Buttons");
			List<string> shown = new List<string>();
			foreach (Transform button in buttons)
			{
				shown.Add(button.name + ":" + button.GetComponentInChildren<tk2dTextMesh>().text);
			}
			Assert.Equal(new List<string> { "No:Not now", "Yes:Keep-it" }, shown);
			FrameLoop.RunFor(0.5f);
			// A press and release at (0, 400) gives no answer. Only a named button answers.
			TitleScene.Mouse(new Vector2(0, 400), true);
			TitleScene.Mouse(new Vector2(0, 400), false);
			Assert.Empty(answers);
			s.Answer("Yes");
			Assert.Equal(new List<string> { "Yes" }, answers);
			Assert.Equal("Second", s.dialogs.messageText.text);
			// Answering Yes replaces the first dialog's buttons with the second's.
			Assert.Null(buttons.Find("Yes"));
			s.Answer("OK");
			Assert.Equal(new List<string> { "Yes", "OK" }, answers);
			Assert.False(s.dialogs.dialog.gameObject.activeSelf || ULSInput.CaptureInputs);
			// After the last answer the dialog hides, input capture ends and every button is
			// removed.
			Assert.Equal(0, buttons.childCount);
		}
		finally
		{
			ULSUIManager.OnDialogButtonCallback -= answer;
		}
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void UsersFillFiveSlotsBesideNewUserThenSixAPageAndASwipePagesWithoutLoggingIn()
	{
		foreach (string name in new string[] { "Fay", "eve", "Dan", "Cat", "bob", "Ann" })
		{
			Directory.CreateDirectory(Users(name));
		}
		Application.platform = RuntimePlatform.OSXEditor;
		s = new TitleScene();
		// Ann, bob, Cat, Dan, eve: the order ignores case, since ordinal order would put bob and
		// eve after Fay. The sixth user, Fay, goes to page two.
		Assert.Equal(new List<string> { "New User ...", "Ann", "bob", "Cat", "Dan", "eve" }, TitleScene.Page(s.usersBrowser));
		Assert.True(s.usersBrowser.nextButton.gameObject.activeSelf);

		tk2dUIItem cat = TitleScene.Tile(s.usersBrowser, "Cat");
		Vector2 from = cat.transform.position;
		// A press on Cat followed by a 600-unit leftward move in six steps, then release, turns to
		// the next page. Cat is not chosen, so no one logs in.
		TitleScene.Mouse(from, true);
		tk2dUIManager.Press(cat, true);
		for (int i = 1; i <= 6; i++)
		{
			TitleScene.Mouse(from - new Vector2(100 * i, 0), true);
		}
		FrameLoop.RunFor(0.3f);
		TitleScene.Mouse(from - new Vector2(600, 0), false);
		tk2dUIManager.Press(cat, false);
		Assert.Equal(new List<string> { "Fay" }, TitleScene.Page(s.usersBrowser));
		Assert.True(s.usersBrowser.prevButton.gameObject.activeSelf && !s.usersBrowser.nextButton.gameObject.activeSelf);
		Assert.Null(s.title.currentUserDirectory);

		// Let go away from the can, a lifted tile goes back in place and nothing is asked.
		tk2dUIItem fay = TitleScene.Tile(s.usersBrowser, "Fay");
		TitleScene.DragTile(fay, new Vector2(600, 300));
		Assert.False(s.trashCan.dialog.gameObject.activeSelf);
		// The tile's drag part returns to unit scale and zero local position.
		Assert.Equal(Vector3.one, ((UserItem)fay).drag.localScale);
		Assert.Equal(Vector3.zero, ((UserItem)fay).drag.localPosition);
		Assert.True(Directory.Exists(Users("Fay")) && s.title.currentUserDirectory == null);
		Assert.Empty(FrameLoop.Errors);
	}
}
