// Stand-in for HOTween's TweenDelegate: the callback types TweenParms takes.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}
}
