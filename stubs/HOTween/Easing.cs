// Part of the HOTween stand-in: maps a tween's progress (0..1) through its EaseType.
using System;

namespace Holoville.HOTween.Core
{
	internal static class Easing
	{
		const float Back = 1.70158f;

		internal static float Evaluate(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.EaseInQuad:
					return t * t;
				case EaseType.EaseOutQuad:
					return t * (2f - t);
				case EaseType.EaseInOutQuad:
					return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case EaseType.EaseOutCubic:
					return 1f - (1f - t) * (1f - t) * (1f - t);
				case EaseType.EaseInOutCubic:
					return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
				case EaseType.EaseInBack:
					return t * t * ((Back + 1f) * t - Back);
				case EaseType.EaseOutBack:
					float u = t - 1f;
					return u * u * ((Back + 1f) * u + Back) + 1f;
				case EaseType.EaseOutElastic:
					if (t <= 0f || t >= 1f)
						return t <= 0f ? 0f : 1f;
					const float period = 0.3f;
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4f) * 2 * Math.PI / period)) + 1f;
				default:
					return t;
			}
		}
	}
}
