using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Driving the users and library browsers, the trash can and the message dialog as a user does.
/// </summary>
public partial class TitleScene
{
	/// <summary>The tiles on the browser's page, in order, once the page has come in.</summary>
	public static tk2dUIItem[] Tiles(MonoBehaviour browser)
	{
		Transform content = browser.transform.Find("Content");
		FrameLoop.RunFor(0.1f);
		FrameLoop.RunUntil(() => content.Find("futurePage") == null && content.Find("currentPage") != null
			&& content.Find("currentPage").localPosition.x == 0, 5f);
		return content.GetComponentsInChildren<tk2dUIItem>();
	}

	public static List<string> Page(MonoBehaviour browser)
	{
		return new List<string>(Array.ConvertAll(Tiles(browser), Title));
	}

	public static tk2dUIItem Tile(MonoBehaviour browser, string title)
	{
		return Array.Find(Tiles(browser), t => Title(t) == title);
	}

	static string Title(tk2dUIItem tile)
	{
		return tile.transform.Find("Title").GetComponent<tk2dTextMesh>().text;
	}

	/// <summary>Taps a tile: a press and release with the pointer on it.</summary>
	public static void TapTile(tk2dUIItem tile)
	{
		Mouse(tile.transform.position, true);
		tk2dUIManager.Press(tile, true);
		Mouse(tile.transform.position, false);
		tk2dUIManager.Press(tile, false);
		FrameLoop.RunFrame();
	}

	/// <summary>Holds a tile still until it lifts, moves the pointer to to and lets go there.</summary>
	public static void DragTile(tk2dUIItem tile, Vector2 to)
	{
		Vector2 from = tile.transform.position;
		Mouse(from, true);
		tk2dUIManager.Press(tile, true);
		FrameLoop.RunFor(0.8f);
		for (int i = 1; i <= 6; i++)
		{
			Mouse(from + (to - from) * (i / 6f), true);
		}
		FrameLoop.RunFor(0.3f);
		Mouse(to, false);
		tk2dUIManager.Press(tile, false);
		FrameLoop.RunFor(0.6f);
	}

	/// <summary>Clicks the message dialog's button of that name.</summary>
	public void Answer(string button)
	{
		FrameLoop.RunUntil(() => !Holoville.HOTween.HOTween.IsTweening(dialogs.dialog), 2f);
		Vector2 at = dialogs.dialog.Find("Buttons/" + button).position;
		Mouse(at, true);
		Mouse(at, false);
		FrameLoop.RunFor(0.6f);
	}

	/// <summary>Presses a main-menu tab.</summary>
	public void Menu(string tab)
	{
		Press(Array.Find(title.buttons, b => b.name == tab));
		Settle();
	}
}
