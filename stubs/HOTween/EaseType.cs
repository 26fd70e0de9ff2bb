// Stand-in for HOTween's EaseType (HOTween is not on this machine): the eases src uses.
namespace Holoville.HOTween
{
	public enum EaseType
	{
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInBack,
		EaseOutBack,
		EaseOutElastic
	}
}
