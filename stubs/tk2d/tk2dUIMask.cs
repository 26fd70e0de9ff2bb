// Stand-in for 2D Toolkit's tk2dUIMask (the toolkit is not on this machine).
using UnityEngine;

public class tk2dUIMask : MonoBehaviour
{
	public Vector2 size = new Vector2(1f, 1f);

	// The mask mesh is not built here.
	public void Build()
	{
	}
}
