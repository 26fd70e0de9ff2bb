// Stand-in for 2D Toolkit's tk2dUIManager (the toolkit is not on this machine).
// There is no pointer to raycast, so a test presses an item directly with Press. As in the app,
// nothing is delivered while the live manager's InputEnabled is false or ULSInput.CaptureInputs
// is set. With no manager in the scene (a test of one widget), presses are delivered.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	public bool InputEnabled = true;
	public bool UseMultiTouch;

	// Presses (down true) or releases (down false) an item with the mouse pointer at
	// Input.mousePosition. Items that are disabled, destroyed or under an inactive object get
	// nothing.
	public static void Press(tk2dUIItem item, bool down)
	{
		tk2dUIManager manager = FindObjectOfType<tk2dUIManager>();
		if (manager != null && !manager.InputEnabled)
			return;
		if (ULSInput.CaptureInputs || item == null || !item.enabled)
			return;
		for (Transform t = item.transform; t != null; t = t.parent)
		{
			if (!t.gameObject.activeSelf)
				return;
		}
		tk2dUITouch touch = new tk2dUITouch(TouchPhase.Began, tk2dUITouch.MOUSE_POINTER_FINGER_ID, Input.mousePosition, Vector2.zero, tk2dUITime.deltaTime);
		item.Deliver(down, touch);
	}
}
