// Stand-in for 2D Toolkit's tk2dCamera (the toolkit is not on this machine).
// It keeps the layout's resolution and extents (2048x1536, one world unit per pixel); a test may
// set others.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionHeight = 1536;
	public Vector2 NativeResolution = new Vector2(2048f, 1536f);
	public Vector2 TargetResolution = new Vector2(2048f, 1536f);
	// The world rectangle the camera shows.
	public Rect ScreenExtents = new Rect(-1024f, -768f, 2048f, 1536f);
}
