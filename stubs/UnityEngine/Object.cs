// Stand-in for Unity's UnityEngine.Object (the engine is not on this machine): names, Destroy at
// the end of the frame, "destroyed equals null", Instantiate of a whole hierarchy, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object ? this == (Object)other : (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object obj)
		{
			if (obj)
				FrameLoop.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// No scenes are loaded here, so every object already lives on.
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindLive(type))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in FindLive(typeof(T)))
				found.Add((T)o);
			return found.ToArray();
		}

		static IEnumerable<Object> FindLive(Type type)
		{
			foreach (GameObject go in GameObject.All.ToArray())
			{
				if (!go || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (Component c in go.components.ToArray())
					if (c && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		/// <summary>Copies the original's hierarchy with its components; serialized fields that point into the
		/// original hierarchy point into the copy. The copy wakes if it is active.</summary>
		public static Object Instantiate(Object original)
		{
			// Any Object that is neither a GameObject nor a Component throws InvalidCastException
			// here, while Unity can also clone other objects such as materials.
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyHierarchy(source, null, map);
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.transform.localRotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			}
			copy.Activate();
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.activeSelfField = source.activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if (parent != null)
				copy.transform.AttachTo(parent);
			foreach (Component c in source.components)
			{
				if (c is Transform || !c)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				if (c is Behaviour)
					((Behaviour)cc).enabledField = ((Behaviour)c).enabled;
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
				CopyHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			// Only public fields are copied, while Unity also copies private fields marked
			// SerializeField. Those fields keep the fresh instance's defaults in a copy made here.
			foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				object value;
				if (!f.IsInitOnly && CopyValue(f.GetValue(from), f.FieldType, map, out value))
					f.SetValue(to, value);
			}
		}

		// What Unity serializes: primitives, strings, enums, structs, engine objects (remapped),
		// and arrays and lists of those.
		static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object mapped;
				if (value != null && map.TryGetValue((Object)value, out mapped))
					copy = mapped;
				return true;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string))
				return true;
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type == typeof(object))
				return false;
			if (type.IsArray)
			{
				if (value == null)
					return true;
				Array source = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object element;
					if (CopyValue(source.GetValue(i), type.GetElementType(), map, out element))
						array.SetValue(element, i);
				}
				copy = array;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (value == null)
					return true;
				IList list = (IList)Activator.CreateInstance(type);
				Type elementType = type.GetGenericArguments()[0];
				foreach (object item in (IList)value)
				{
					object element;
					if (CopyValue(item, elementType, map, out element))
						list.Add(element);
				}
				copy = list;
				return true;
			}
			// A field whose type is a class other than List keeps the fresh instance's default
			// here, while Unity deep-copies Serializable classes.
			return type.IsValueType;
		}
	}
}
