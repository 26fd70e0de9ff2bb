using UnityEngine;

/// <summary>
/// UI Sprite Animator. This ignores the timescale
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
	public override void LateUpdate() {
		// Advances with the unscaled UI clock, so animations keep playing while the game is paused
		// or slowed.
		UpdateAnimation(tk2dUITime.deltaTime);
	}
}
