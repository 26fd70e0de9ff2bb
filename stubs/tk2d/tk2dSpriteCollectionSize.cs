// Stand-in for 2D Toolkit's tk2dSpriteCollectionSize (the toolkit is not on this machine).
public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 100f;
}
