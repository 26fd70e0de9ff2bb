// Stand-in for 2D Toolkit's tk2dSpriteFromTexture (the toolkit is not on this machine).
// Building makes the sprite on the same object show the texture, named after it.
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture2D texture;
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();

	public void ForceBuild()
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && texture != null)
			sprite.SetSprite(texture.name);
	}
}
