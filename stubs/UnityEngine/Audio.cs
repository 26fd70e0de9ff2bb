// Stand-in for Unity's audio types and UnityEngine.Microphone (the engine is not on this machine).
// Nothing is played. The microphone is a device this machine lacks: a test may name devices and set
// the level its samples carry.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal int samples;
		internal int frequency;
		internal float level;

		public float length { get { return 0f; } }

		public bool GetData(float[] data, int offsetSamples)
		{
			for (int i = 0; i < data.Length; i++)
				data[i] = level;
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public int priority = 128;
		public float volume = 1f;

		public bool isPlaying { get { return false; } }

		public void Play() { }
		public void PlayDelayed(float delay) { }
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() { }
	}

	public class AudioListener : Behaviour
	{
	}

	public static class Microphone
	{
		/// <summary>What a test says the device's samples carry (0..1).</summary>
		public static float level;
		public static string[] devices = new string[0];
		static AudioClip recording;
		static float startedAt;

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			if (devices.Length == 0)
				return null;
			recording = new AudioClip();
			recording.samples = lengthSec * frequency;
			recording.frequency = frequency;
			startedAt = Time.realtimeSinceStartup;
			return recording;
		}

		public static void End(string deviceName)
		{
			recording = null;
		}

		public static bool IsRecording(string deviceName)
		{
			return recording != null;
		}

		public static int GetPosition(string deviceName)
		{
			if (recording == null)
				return 0;
			recording.level = level;
			return (int)((Time.realtimeSinceStartup - startedAt) * recording.frequency) % recording.samples;
		}
	}
}
