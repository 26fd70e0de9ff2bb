// Stand-in for HOTween's Tweener: one running tween, advanced by HOTween each frame.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		internal readonly object target;
		internal readonly TweenParms parms;
		internal bool killed;
		readonly float duration;
		float elapsed;
		List<TweenedProperty> props;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
		}

		// Moves the tween on by dt seconds; true once it has reached its end.
		internal bool Advance(float dt)
		{
			elapsed += dt;
			if (elapsed < parms.delay)
				return false;

			if (props == null)
			{
				// Start values are read when the delay is over.
				props = new List<TweenedProperty>();
				foreach (KeyValuePair<string, object> prop in parms.props)
				{
					TweenedProperty tweened = TweenedProperty.Find(target, prop.Key, prop.Value);
					if (tweened != null)
					{
						tweened.Begin();
						props.Add(tweened);
					}
				}
			}

			float t = duration > 0f ? Mathf.Clamp01((elapsed - parms.delay) / duration) : 1f;
			float eased = t >= 1f ? 1f : Easing.Evaluate(parms.ease, t);
			foreach (TweenedProperty prop in props)
				prop.Apply(eased);

			if (parms.onUpdate != null)
				parms.onUpdate();
			return t >= 1f;
		}

		internal void Complete()
		{
			if (parms.onComplete != null)
				parms.onComplete();
			if (parms.onCompleteWParms != null)
				parms.onCompleteWParms(new TweenEvent(parms.onCompleteParms));
		}
	}
}
