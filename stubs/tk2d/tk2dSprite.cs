// Stand-in for 2D Toolkit's tk2dSprite (the toolkit is not on this machine).
public class tk2dSprite : tk2dBaseSprite
{
}
