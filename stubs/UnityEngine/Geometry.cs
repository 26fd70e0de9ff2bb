// Stand-in for Unity's UnityEngine.Rect, Bounds, Ray and RaycastHit (the engine is not on this machine).
using System;

namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public void Encapsulate(Bounds other)
		{
			Vector3 min = center - extents;
			Vector3 max = center + extents;
			Vector3 otherMin = other.center - other.extents;
			Vector3 otherMax = other.center + other.extents;
			min = new Vector3(Math.Min(min.x, otherMin.x), Math.Min(min.y, otherMin.y), Math.Min(min.z, otherMin.z));
			max = new Vector3(Math.Max(max.x, otherMax.x), Math.Max(max.y, otherMax.y), Math.Max(max.z, otherMax.z));
			center = (min + max) * 0.5f;
			extents = (max - min) * 0.5f;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			// A zero direction gives NaN components here, while Unity's normalizing turns it into
			// a zero vector.
			this.direction = direction / direction.magnitude;
		}
	}

	public struct RaycastHit
	{
		public Transform transform;
		public float distance;
	}
}
