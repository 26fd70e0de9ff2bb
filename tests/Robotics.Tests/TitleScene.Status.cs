using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The status tray for scenes other than Title: the Cortex debug screen holds one too, with no
/// TitleUIManager.
/// </summary>
public partial class TitleScene
{
	/// <summary>Only a prefab holder, for the builders another scene borrows.</summary>
	TitleScene(Transform prefabs)
	{
		this.prefabs = prefabs;
	}

	/// <summary>A tray under ui (a tk2dCamera's object), its prefabs kept under prefabs.</summary>
	public static StatusTray TrayFor(Transform ui, Transform prefabs)
	{
		return new TitleScene(prefabs).Tray(ui, new List<tk2dUIItem>());
	}
}
