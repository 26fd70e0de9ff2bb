// Stand-in for 2D Toolkit's tk2dSpriteAnimator (the toolkit is not on this machine).
// No animation clips exist, so advancing an animation changes nothing.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	public virtual void LateUpdate()
	{
		UpdateAnimation(Time.deltaTime);
	}

	public void UpdateAnimation(float deltaTime)
	{
	}
}
