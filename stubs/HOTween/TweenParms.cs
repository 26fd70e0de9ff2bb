// Stand-in for HOTween's TweenParms: collects what HOTween.To should tween and how.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal float delay;
		internal EaseType ease = EaseType.EaseOutQuad;
		internal string id;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms()
		{
		}

		// Tweens the target's field or property `name` to `endValue`.
		public TweenParms Prop(string name, object endValue)
		{
			props.Add(new KeyValuePair<string, object>(name, endValue));
			return this;
		}

		public TweenParms Delay(float seconds)
		{
			delay = seconds;
			return this;
		}

		public TweenParms Ease(EaseType easeType)
		{
			ease = easeType;
			return this;
		}

		public TweenParms Id(string tweenId)
		{
			id = tweenId;
			return this;
		}

		// Every tween is dropped when it completes, so there is nothing to keep.
		public TweenParms AutoKill(bool kill)
		{
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback callback)
		{
			onUpdate = callback;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
		{
			onComplete = callback;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms callback, params object[] callbackParms)
		{
			onCompleteWParms = callback;
			onCompleteParms = callbackParms;
			return this;
		}
	}
}
