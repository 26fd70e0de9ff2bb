// Stand-in for Unity's UnityEngine.Camera and Screen (the engine is not on this machine). Nothing is
// rendered; a screen point maps 1:1 to a world point offset by the camera's position.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
		public float nearClipPlane = 0.3f;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.tag == "MainCamera")
						return c;
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position + transform.position;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = position - transform.position;
			return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		}
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static int sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}
}
