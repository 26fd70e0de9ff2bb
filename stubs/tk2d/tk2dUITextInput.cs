// Stand-in for 2D Toolkit's tk2dUITextInput (the toolkit is not on this machine).
// No keyboard exists; a test types by setting Text.
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
	public string Text = "";
	public string emptyDisplayText = "";
	public int fieldLength;

	public bool IsFocus { get; private set; }

	public void SetFocus(bool focus)
	{
		IsFocus = focus;
	}
}
