// Stand-in for Unity's UnityEngine.GameObject (the engine is not on this machine): components, the
// active flag with Awake/OnEnable/OnDisable, lookups in the hierarchy and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static List<GameObject> All = new List<GameObject>();

		internal List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		Transform transformField;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			transformField = new Transform();
			Attach(transformField);
			All.Add(this);
		}

		internal void Attach(Component c)
		{
			c.gameObjectField = this;
			components.Add(c);
		}

		public Transform transform { get { return transformField; } }
		public GameObject gameObject { get { return this; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool activeSelf { get { return activeSelfField; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformField; t != null; t = t.parent)
					if (!t.gameObject.activeSelfField || t.gameObject.destroyed)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfField)
				return;
			if (!value)
				Deactivate();
			activeSelfField = value;
			if (value)
				Activate();
		}

		/// <summary>Runs Awake and OnEnable on every component below that is now active and has not run them.</summary>
		internal void Activate()
		{
			if (!activeInHierarchy)
				return;
			foreach (GameObject go in Subtree(this, false))
				foreach (Component c in go.components.ToArray())
					if (c)
						c.Wake();
		}

		internal void Deactivate()
		{
			if (!activeInHierarchy)
				return;
			foreach (GameObject go in Subtree(this, false))
				foreach (Component c in go.components.ToArray())
					if (c)
						c.Sleep();
		}

		internal static List<GameObject> Subtree(GameObject root, bool includeInactive)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root, includeInactive, list);
			return list;
		}

		static void AddSubtree(GameObject go, bool includeInactive, List<GameObject> list)
		{
			if (!includeInactive && !go.activeSelfField)
				return;
			list.Add(go);
			foreach (Transform child in go.transform.children)
				AddSubtree(child.gameObject, includeInactive, list);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null)
					AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy)
				c.Wake();
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (c && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c && c is T)
					return (T)(object)c;
			return default(T);
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Subtree(this, true))
			{
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
					if (c && c is T)
						found.Add((T)(object)c);
			}
			return found.ToArray();
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in All)
				if (go && go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		/// <summary>Calls the named method on every script of this object, as the engine does.</summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || !c)
					continue;
				MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// A missing method is skipped silently, while Unity's SendMessage with default
				// options logs an error when nothing receives it.
				if (m == null)
					continue;
				// An exception thrown by the method reaches the caller wrapped in
				// TargetInvocationException, while Unity logs it and goes on.
				m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
		}
	}
}
