// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (the engine is not on this
// machine): the script lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectField;
		internal bool awoken;

		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }
		public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(false); }

		internal virtual void Wake()
		{
			awoken = true;
		}

		internal virtual void Sleep()
		{
		}

		internal void Call(string method)
		{
			MethodInfo m = FrameLoop.Method(GetType(), method);
			if (m == null)
				return;
			try
			{
				m.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				FrameLoop.Fail(e.InnerException);
			}
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;

		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (value == enabledField)
					return;
				enabledField = value;
				if (!awoken || !gameObject.activeInHierarchy)
					return;
				if (value)
					Call("OnEnable");
				else
					Call("OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		internal override void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				Call("Awake");
			}
			if (enabledField && this)
				Call("OnEnable");
		}

		internal override void Sleep()
		{
			if (enabledField && awoken)
				Call("OnDisable");
			FrameLoop.StopCoroutines(this, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return FrameLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A name that matches no method throws here, while Unity logs an error and starts
			// nothing.
			return FrameLoop.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			FrameLoop.StopCoroutines(this, methodName);
		}

		public void StopAllCoroutines()
		{
			FrameLoop.StopCoroutines(this, null);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
