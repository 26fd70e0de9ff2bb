// Stand-in for 2D Toolkit's tk2dSlicedSprite (the toolkit is not on this machine).
// dimensions is inherited from the tk2dBaseSprite stand-in.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	// Borders only shape the mesh, and no mesh is drawn here.
	public void SetBorder(float left, float bottom, float right, float top)
	{
	}
}
