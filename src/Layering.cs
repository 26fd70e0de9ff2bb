using UnityEngine;

/// <summary>
/// Moves a whole hierarchy to a layer (which cameras draw it) or a sorting layer (its draw order).
/// </summary>
public class Layering {

	/// <summary>
	/// Sets the layer of obj and every child; with includeInactive false, inactive children keep
	/// theirs. Inactive children are included by default, so rows built into a closed list get the
	/// list's layer too.
	/// </summary>
	public static void SetLayerRecursive(GameObject obj, int layer, bool includeInactive = true) {
		foreach (Transform t in obj.GetComponentsInChildren<Transform>(includeInactive)) {
			t.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Puts every renderer of obj and its children on sorting layer sortingLayer, so they draw
	/// above lower layers; with includeInactive false, inactive children keep theirs.
	/// </summary>
	public static void SetSortingLayerRecursive(GameObject obj, int sortingLayer, bool includeInactive) {
		foreach (Renderer r in obj.GetComponentsInChildren<Renderer>(includeInactive)) {
			r.sortingLayerID = sortingLayer;
		}
	}
}
