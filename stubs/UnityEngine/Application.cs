// Stand-in for Unity's UnityEngine.Application, SystemInfo, QualitySettings, Debug, Gizmos and the
// script attributes (the engine is not on this machine). There are no scenes: LoadLevel only records
// and logs the name.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		/// <summary>The environment variable that points persistentDataPath at a folder of the caller's.</summary>
		public const string PersistentDataPathVariable = "PERSISTENT_DATA_PATH";

		/// <summary>
		/// Fixed at LinuxPlayer whatever this machine runs, unlike Unity, where platform reports
		/// the running platform and cannot be set.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static string loadedLevelName = "";

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		/// <summary>
		/// Unlike Unity's per-product folder, this is the PERSISTENT_DATA_PATH folder, or .robotics
		/// under the user's home, and it is created on every read.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".robotics");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void LoadLevel(string name)
		{
			loadedLevelName = name;
			Debug.Log("LoadLevel: " + name);
		}

		public static void LoadLevelAdditive(string name)
		{
			loadedLevelName = name;
			Debug.Log("LoadLevelAdditive: " + name);
		}
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SystemInfo
	{
		public static bool supportsAccelerometer;
		public static string deviceModel { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class QualitySettings
	{
		static int level;
		public static int antiAliasing;
		public static int vSyncCount;

		public static int GetQualityLevel() { return level; }
		/// <summary>
		/// Only stores the index; Unity also applies that level's settings.
		/// </summary>
		public static void SetQualityLevel(int index) { level = index; }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		/// <summary>
		/// Draws nothing, unlike Unity, which shows the ray in the scene view; DrawWireCube below
		/// draws nothing either.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}

	public sealed class HideInInspector : Attribute
	{
	}

	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}
}
