// Stand-in for 2D Toolkit's tk2dUIItem (the toolkit is not on this machine).
// A button: it raises its events when the tk2dUIManager stand-in delivers a press to it.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;
	public event Action<tk2dUIItem> OnDownUIItem;
	public event Action<tk2dUIItem> OnReleaseUIItem;

	public bool isHoverEnabled;

	// The touch that began the current (or last) press.
	public tk2dUITouch Touch { get; private set; }

	private bool pressed;

	// Items find their parent item for event bubbling; no bubbling happens here.
	public void UpdateParent()
	{
	}

	// Called by tk2dUIManager: a press raises OnDownUIItem; the release of a pressed item raises
	// OnReleaseUIItem, then OnClick and OnClickUIItem.
	internal void Deliver(bool down, tk2dUITouch touch)
	{
		if (down)
		{
			Touch = touch;
			pressed = true;
			if (OnDownUIItem != null)
				OnDownUIItem(this);
			return;
		}
		if (!pressed)
			return;
		pressed = false;
		if (OnReleaseUIItem != null)
			OnReleaseUIItem(this);
		if (OnClick != null)
			OnClick();
		if (OnClickUIItem != null)
			OnClickUIItem(this);
	}
}
