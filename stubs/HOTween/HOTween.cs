// Stand-in for HOTween's HOTween class (HOTween is not on this machine). Tweens advance once per
// frame on FrameLoop.AfterLateUpdate by Time.deltaTime and are cleared by FrameLoop.Reset.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();

		static HOTween()
		{
			FrameLoop.AfterLateUpdate += Step;
			FrameLoop.OnReset += tweens.Clear;
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Tweener tweener = new Tweener(target, duration, parms);
			tweens.Add(tweener);
			return tweener;
		}

		public static void Kill(Tweener tweener)
		{
			if (tweener != null)
				Remove(tweener);
		}

		public static void Kill(object target)
		{
			foreach (Tweener tweener in tweens.ToArray())
				if (tweener.target == target)
					Remove(tweener);
		}

		public static void Kill(string id)
		{
			foreach (Tweener tweener in tweens.ToArray())
				if (tweener.parms.id == id)
					Remove(tweener);
		}

		public static bool IsTweening(object target)
		{
			foreach (Tweener tweener in tweens)
				if (tweener.target == target)
					return true;
			return false;
		}

		static void Remove(Tweener tweener)
		{
			tweener.killed = true;
			tweens.Remove(tweener);
		}

		// Runs over a copy, so callbacks may start or kill tweens; new ones start next frame.
		static void Step()
		{
			float dt = Time.deltaTime;
			foreach (Tweener tweener in tweens.ToArray())
			{
				if (tweener.killed)
					continue;
				UnityEngine.Object unityTarget = tweener.target as UnityEngine.Object;
				if (tweener.target is UnityEngine.Object && unityTarget == null)
				{
					Remove(tweener);
					continue;
				}
				if (tweener.Advance(dt) && !tweener.killed)
				{
					Remove(tweener);
					tweener.Complete();
				}
			}
		}
	}
}
