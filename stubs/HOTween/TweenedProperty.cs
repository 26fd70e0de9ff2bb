// Part of the HOTween stand-in: one field or property of a tween's target, moved between two
// values component by component (float, Vector2, Vector3, Color, Rect; Quaternion by Euler angles).
using System;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
	internal class TweenedProperty
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		readonly object target;
		readonly PropertyInfo property;
		readonly FieldInfo fieldInfo;
		readonly object endValue;
		float[] from;
		float[] to;

		TweenedProperty(object target, PropertyInfo property, FieldInfo fieldInfo, object endValue)
		{
			this.target = target;
			this.property = property;
			this.fieldInfo = fieldInfo;
			this.endValue = endValue;
		}

		// Null (with a warning, as HOTween does) when the target has no such field or property.
		internal static TweenedProperty Find(object target, string name, object endValue)
		{
			PropertyInfo property = target.GetType().GetProperty(name, Flags);
			FieldInfo fieldInfo = property == null ? target.GetType().GetField(name, Flags) : null;
			if (property == null && fieldInfo == null)
			{
				Debug.LogWarning("HOTween: " + target.GetType().Name + " has no field or property " + name);
				return null;
			}
			return new TweenedProperty(target, property, fieldInfo, endValue);
		}

		Type ValueType
		{
			get { return property != null ? property.PropertyType : fieldInfo.FieldType; }
		}

		// Takes the current value as the start.
		internal void Begin()
		{
			from = ToComponents(property != null ? property.GetValue(target, null) : fieldInfo.GetValue(target));
			float[] end = ToComponents(endValue);
			to = new float[from.Length];
			for (int i = 0; i < to.Length; i++)
			{
				to[i] = i < end.Length ? end[i] : from[i];
				if (ValueType == typeof(Quaternion))
					to[i] = from[i] + ShortestAngle(to[i] - from[i]);
			}
		}

		static float ShortestAngle(float degrees)
		{
			degrees %= 360f;
			if (degrees > 180f)
				degrees -= 360f;
			if (degrees < -180f)
				degrees += 360f;
			return degrees;
		}

		internal void Apply(float t)
		{
			float[] now = new float[from.Length];
			for (int i = 0; i < now.Length; i++)
				now[i] = from[i] + (to[i] - from[i]) * t;
			object value = FromComponents(ValueType, now);
			if (property != null)
				property.SetValue(target, value, null);
			else
				fieldInfo.SetValue(target, value);
		}

		static float[] ToComponents(object value)
		{
			if (value is Vector2)
			{
				Vector2 v = (Vector2)value;
				return new float[] { v.x, v.y };
			}
			if (value is Vector3)
			{
				Vector3 v = (Vector3)value;
				return new float[] { v.x, v.y, v.z };
			}
			if (value is Color)
			{
				Color c = (Color)value;
				return new float[] { c.r, c.g, c.b, c.a };
			}
			if (value is Rect)
			{
				Rect r = (Rect)value;
				return new float[] { r.x, r.y, r.width, r.height };
			}
			if (value is Quaternion)
			{
				Vector3 e = ((Quaternion)value).eulerAngles;
				return new float[] { e.x, e.y, e.z };
			}
			return new float[] { Convert.ToSingle(value) };
		}

		static object FromComponents(Type type, float[] c)
		{
			if (type == typeof(Vector2))
				return new Vector2(c[0], c[1]);
			if (type == typeof(Vector3))
				return new Vector3(c[0], c[1], c[2]);
			if (type == typeof(Color))
				return new Color(c[0], c[1], c[2], c[3]);
			if (type == typeof(Rect))
				return new Rect(c[0], c[1], c[2], c[3]);
			if (type == typeof(Quaternion))
				return Quaternion.Euler(c[0], c[1], c[2]);
			return Convert.ChangeType(c[0], type);
		}
	}
}
