// The stand-in's own player loop (not Unity API): it plays the part of the Unity player, which is not
// on this machine. One frame runs, in the engine's order: posted main-thread work, Start, FixedUpdate,
// Update, coroutines, LateUpdate, tweens (AfterLateUpdate), OnPostRender on cameras, then the
// destroys asked for during the frame. Time comes from a real clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class FrameLoop
	{
		const float FrameSeconds = 1f / 60f;

		class Routine
		{
			public MonoBehaviour owner;
			public string name;
			public Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public object waitingOn;
			public float resumeAt;
			public int frame;
			public Coroutine handle = new Coroutine();
		}

		static readonly Queue<Action> posted = new Queue<Action>();
		static List<Object> toDestroy = new List<Object>();
		static List<Routine> routines = new List<Routine>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int frameCount;
		static float lastFrameAt = -1f;

		/// <summary>Exceptions thrown by scripts; the engine logs them and goes on, and so does this loop.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>Raised once a frame after LateUpdate; tweens advance here.</summary>
		public static event Action AfterLateUpdate;

		/// <summary>Raised by Reset, after every object is gone.</summary>
		public static event Action OnReset;

		/// <summary>Runs the action on the main thread at the start of the next frame (thread-safe).</summary>
		public static void Post(Action action)
		{
			lock (posted)
				posted.Enqueue(action);
		}

		public static void RunFrame()
		{
			float now = Time.realtimeSinceStartup;
			float delta = lastFrameAt < 0f ? FrameSeconds : Math.Min(now - lastFrameAt, Time.maximumDeltaTime);
			lastFrameAt = now;
			Time.deltaTime = delta * Time.timeScale;
			Time.time += Time.deltaTime;
			frameCount++;
			Input.BeginFrame();

			List<Action> actions;
			lock (posted)
			{
				actions = new List<Action>(posted);
				posted.Clear();
			}
			foreach (Action action in actions)
				Guard(action);

			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour b in live)
			{
				if (!b.started && Running(b))
				{
					b.started = true;
					MethodInfo start = Method(b.GetType(), "Start");
					if (start != null && start.ReturnType == typeof(IEnumerator))
						Guard(delegate { b.StartCoroutine((IEnumerator)start.Invoke(b, null)); });
					else
						b.Call("Start");
				}
			}
			// FixedUpdate runs exactly once a frame here, while Unity runs it zero or more times a
			// frame to keep a fixed timestep.
			Each(live, "FixedUpdate");
			Each(live, "Update");
			StepRoutines();
			Each(live, "LateUpdate");
			if (AfterLateUpdate != null)
				Guard(AfterLateUpdate);
			foreach (Camera c in Object.FindObjectsOfType<Camera>())
				if (c.enabled)
					foreach (Component script in c.gameObject.components.ToArray())
						if (script is MonoBehaviour && Running((MonoBehaviour)script))
							script.Call("OnPostRender");
			// Destroys asked for during the frame happen only after the OnPostRender pass, so such
			// an object still gets OnPostRender, while Unity removes it before rendering.
			DestroyQueued();
		}

		/// <summary>Runs frames at about 60 a second until done() holds; false if timeoutSeconds pass first.</summary>
		public static bool RunUntil(Func<bool> done, float timeoutSeconds)
		{
			float end = Time.realtimeSinceStartup + timeoutSeconds;
			while (!done())
			{
				if (Time.realtimeSinceStartup > end)
					return false;
				float frameStart = Time.realtimeSinceStartup;
				RunFrame();
				int rest = (int)((frameStart + FrameSeconds - Time.realtimeSinceStartup) * 1000f);
				if (rest > 0)
					Thread.Sleep(rest);
			}
			return true;
		}

		public static void RunFor(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			RunUntil(delegate { return Time.realtimeSinceStartup >= end; }, seconds + 1f);
		}

		/// <summary>Destroys every object and forgets queued work, as loading an empty scene would.</summary>
		public static void Reset()
		{
			// Every object is destroyed here, including those passed to DontDestroyOnLoad, which
			// Unity keeps across a scene load.
			foreach (GameObject go in GameObject.All.ToArray())
				if (go && go.transform.parent == null) // a child of a root destroyed before is gone already
					DestroyNow(go);
			GameObject.All.Clear();
			lock (posted)
				posted.Clear();
			toDestroy.Clear();
			routines.Clear();
			Input.Reset();
			Microphone.End(null);
			Microphone.devices = new string[0];
			Microphone.level = 0f;
			SystemInfo.supportsAccelerometer = false;
			Time.timeScale = 1f;
			Application.loadedLevelName = "";
			Application.platform = RuntimePlatform.LinuxPlayer;
			if (OnReset != null)
				OnReset();
			Errors.Clear();
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!toDestroy.Contains(obj))
				toDestroy.Add(obj);
		}

		static void DestroyQueued()
		{
			while (toDestroy.Count > 0)
			{
				Object[] queued = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (Object obj in queued)
					if (obj)
						DestroyNow(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null)
			{
				if (!(obj is Component))
				{
					obj.destroyed = true;
					return;
				}
				Component c = (Component)obj;
				Finish(c);
				c.gameObject.components.Remove(c);
				return;
			}
			go.transform.AttachTo(null);
			foreach (GameObject part in GameObject.Subtree(go, true))
			{
				foreach (Component c in part.components.ToArray())
					Finish(c);
				part.destroyed = true;
				GameObject.All.Remove(part);
			}
		}

		static void Finish(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.awoken)
			{
				if (b.enabledField && b.gameObject.activeInHierarchy)
					b.Call("OnDisable");
				b.Call("OnDestroy");
			}
			if (b != null)
				StopCoroutines(b, null);
			c.destroyed = true;
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.All.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is MonoBehaviour && c.awoken)
							live.Add((MonoBehaviour)c);
			return live;
		}

		static bool Running(MonoBehaviour b)
		{
			return b && b.enabledField && b.awoken && b.gameObject.activeInHierarchy;
		}

		static void Each(List<MonoBehaviour> live, string message)
		{
			foreach (MonoBehaviour b in live)
				if (b.started && Running(b))
					b.Call(message);
		}

		internal static MethodInfo Method(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			methods[key] = m;
			return m;
		}

		internal static void Fail(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (TargetInvocationException e)
			{
				Fail(e.InnerException);
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Routine r = new Routine();
			r.owner = owner;
			r.name = name;
			r.frame = frameCount;
			r.stack.Push(routine);
			routines.Add(r);
			Advance(r);
			return r.handle;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Routine r in routines.ToArray())
				if (r.owner == (object)owner && (name == null || r.name == name))
					End(r);
		}

		static void End(Routine r)
		{
			r.handle.done = true;
			routines.Remove(r);
		}

		static void StepRoutines()
		{
			foreach (Routine r in routines.ToArray())
			{
				if (r.handle.done || !routines.Contains(r))
					continue;
				if (!r.owner || !r.owner.gameObject.activeInHierarchy)
				{
					End(r);
					continue;
				}
				if (Ready(r))
					Advance(r);
			}
		}

		static bool Ready(Routine r)
		{
			object w = r.waitingOn;
			if (w is WaitForSeconds)
				return Time.time >= r.resumeAt;
			if (w is WWW)
				return ((WWW)w).isDone;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			return r.frame != frameCount;
		}

		static void Advance(Routine r)
		{
			while (true)
			{
				IEnumerator top = r.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Fail(e);
					End(r);
					return;
				}
				if (!more)
				{
					r.stack.Pop();
					if (r.stack.Count == 0)
					{
						End(r);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					r.stack.Push((IEnumerator)current);
					continue;
				}
				r.waitingOn = current;
				r.frame = frameCount;
				if (current is WaitForSeconds)
					r.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
				return;
			}
		}
	}
}
