// Stand-in for 2D Toolkit's tk2dUIScrollbar (the toolkit is not on this machine).
using UnityEngine;

public class tk2dUIScrollbar : MonoBehaviour
{
	public float scrollBarLength;
	public float thumbLength;
	public Transform thumbTransform;
}
