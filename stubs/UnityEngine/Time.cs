// Stand-in for Unity's UnityEngine.Time (the engine is not on this machine): a real clock, advanced
// once a frame by FrameLoop.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1f;
		public static float maximumDeltaTime = 0.33333334f;

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}
	}
}
