// Stand-in for HOTween's TweenEvent: hands OnComplete's extra arguments to the callback.
namespace Holoville.HOTween
{
	public class TweenEvent
	{
		public readonly object[] parms;

		internal TweenEvent(object[] parms)
		{
			this.parms = parms;
		}
	}
}
