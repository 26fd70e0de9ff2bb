// Stand-in for 2D Toolkit's tk2dUIScrollableArea (the toolkit is not on this machine).
// It keeps its lengths and parts; no scrolling happens.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public float ContentLength;
	public float VisibleAreaLength;
	public GameObject contentContainer;
	public tk2dUIScrollbar scrollBar;
}
