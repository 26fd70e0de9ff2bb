// Stand-in for 2D Toolkit's tk2dClippedSprite (the toolkit is not on this machine).
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	// The visible part of the sprite as fractions of its size (0..1).
	public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
}
