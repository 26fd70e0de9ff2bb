// Stand-in for 2D Toolkit's tk2dBaseSprite (the toolkit is not on this machine).
// No art exists, so a sprite only keeps what it was told: colour, sprite name, size, scale.
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class tk2dBaseSprite : MonoBehaviour, IDrawnBounds
{
	// Where the sprite sits relative to its transform. Only the value src names is here.
	public enum Anchor
	{
		MiddleCenter
	}

	public Color color = new Color(1f, 1f, 1f, 1f);
	public Vector3 scale = Vector3.one;

	// The size of the sprite's art in world units (before scale). src sets it on sliced sprites;
	// for other sprites a test sets it as the art would have.
	public Vector2 dimensions = Vector2.zero;

	// The name last given to SetSprite, so a test can see which sprite is shown.
	public string SpriteName { get; private set; }

	public void SetSprite(string name)
	{
		SpriteName = name;
	}

	// Local bounds, centred on the transform: dimensions times scale.
	public Bounds GetBounds()
	{
		Bounds b = new Bounds();
		b.center = Vector3.zero;
		b.size = new Vector3(Mathf.Abs(dimensions.x * scale.x), Mathf.Abs(dimensions.y * scale.y), 0f);
		return b;
	}

	// What the Renderer on this object reports as its bounds.
	Bounds IDrawnBounds.LocalBounds()
	{
		return GetBounds();
	}
}
