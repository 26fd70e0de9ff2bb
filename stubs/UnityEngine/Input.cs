// Stand-in for Unity's UnityEngine.Input and the device sensors (the engine is not on this machine).
// There is no touch screen, mouse, keyboard, compass or GPS here: by default nothing is pressed and
// no sensor runs. A test or a start program sets the state the engine would report; presses and
// releases count as "down"/"up" in the first frame that sees them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		RightArrow = 275,
		LeftArrow = 276
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Compass
	{
		// Whether the device has a compass (set by a test); without one, enabling it has no effect.
		public bool present;
		bool on;

		public bool enabled
		{
			get { return on; }
			set { on = value && present; }
		}

		public float magneticHeading;
	}

	public enum LocationServiceStatus
	{
		Stopped,
		Initializing,
		Running,
		Failed
	}

	public struct LocationInfo
	{
		public float latitude;
		public float longitude;
	}

	public class LocationService
	{
		public LocationServiceStatus status;
		public LocationInfo lastData;

		public void Start()
		{
		}
	}

	public static class Input
	{
		static HashSet<int> held = new HashSet<int>();
		static HashSet<int> heldLastFrame = new HashSet<int>();
		static HashSet<int> heldThisFrame = new HashSet<int>();

		public static Vector3 mousePosition;
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];
		public static Compass compass = new Compass();
		public static LocationService location = new LocationService();

		/// <summary>Presses (true) or releases a mouse button; for tests and start programs.</summary>
		public static void SetMouseButton(int button, bool down)
		{
			Set(1000 + button, down);
		}

		/// <summary>Presses (true) or releases a key; for tests and start programs.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			Set((int)key, down);
		}

		static void Set(int code, bool down)
		{
			if (down)
				held.Add(code);
			else
				held.Remove(code);
		}

		internal static void BeginFrame()
		{
			heldLastFrame = heldThisFrame;
			heldThisFrame = new HashSet<int>(held);
		}

		internal static void Reset()
		{
			held.Clear();
			heldLastFrame.Clear();
			heldThisFrame.Clear();
			mousePosition = Vector3.zero;
			acceleration = Vector3.zero;
			touches = new Touch[0];
			compass = new Compass();
			location = new LocationService();
		}

		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static float GetAxis(string axisName) { return 0f; }

		public static bool GetMouseButton(int button) { return heldThisFrame.Contains(1000 + button); }
		public static bool GetMouseButtonDown(int button) { return Down(1000 + button); }
		public static bool GetMouseButtonUp(int button) { return Up(1000 + button); }
		public static bool GetKey(KeyCode key) { return heldThisFrame.Contains((int)key); }
		public static bool GetKeyDown(KeyCode key) { return Down((int)key); }
		public static bool GetKeyUp(KeyCode key) { return Up((int)key); }

		static bool Down(int code) { return heldThisFrame.Contains(code) && !heldLastFrame.Contains(code); }
		static bool Up(int code) { return !heldThisFrame.Contains(code) && heldLastFrame.Contains(code); }
	}
}
