using UnityEngine;

/// <summary>
/// Upload progress in the status tray: the bar grows across the tray as percent goes from 0 to 1.
/// </summary>
public class ProgressBar : MonoBehaviour
{
	public tk2dSlicedSprite bar;
	public tk2dSlicedSprite tray;

	private float _percent;

	/// <summary>
	/// 0..1; values outside are clamped. With a 300-wide tray, 0.5 gives a 150-wide bar.
	/// </summary>
	public float percent
	{
		get { return _percent; }
		set
		{
			_percent = Mathf.Clamp01(value);
			Vector2 barSize = tray.dimensions;
			barSize.x *= _percent;
			bar.dimensions = barSize;
		}
	}
}
