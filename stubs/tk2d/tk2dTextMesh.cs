// Stand-in for 2D Toolkit's tk2dTextMesh (the toolkit is not on this machine).
// No font exists: the text is kept as set, and its size is estimated from a fixed glyph size in
// the world units src uses (about one unit per screen pixel on a 2048x1536 layout).
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class tk2dTextMesh : MonoBehaviour, IDrawnBounds
{
	private const float GlyphWidth = 16f;
	private const float LineHeight = 32f;

	public string text = "";
	public Color color = new Color(1f, 1f, 1f, 1f);
	// Kept only; the stand-in neither truncates nor wraps the text.
	public int maxChars;
	public int wordWrapWidth;

	// The mesh is not built here, so there is nothing to commit.
	public void Commit()
	{
	}

	// Width is the longest line's characters times GlyphWidth, height is the lines times
	// LineHeight; an empty string measures zero.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		Bounds b = new Bounds();
		if (string.IsNullOrEmpty(str))
			return b;
		string[] lines = str.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			if (line.Length > longest)
				longest = line.Length;
		}
		b.size = new Vector3(longest * GlyphWidth, lines.Length * LineHeight, 0f);
		return b;
	}

	// What the Renderer on this object reports as its bounds.
	Bounds IDrawnBounds.LocalBounds()
	{
		return GetEstimatedMeshBoundsForString(text);
	}
}
