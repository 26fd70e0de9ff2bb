// Stand-in for Unity's colliders, renderers and UnityEngine.Physics (the engine is not on this
// machine). Rays hit the world-space boxes of active, enabled box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	/// <summary>What a component that draws something reports as its extent in its own space.</summary>
	internal interface IDrawnBounds
	{
		Bounds LocalBounds();
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingLayerID;

		public Bounds bounds
		{
			get
			{
				IDrawnBounds drawn = GetComponent<IDrawnBounds>();
				Bounds local = drawn != null ? drawn.LocalBounds() : new Bounds();
				Vector3 scale = transform.lossyScale;
				return new Bounds(transform.position + transform.rotation * Vector3.Scale(scale, local.center),
					Abs(Vector3.Scale(scale, local.size)));
			}
		}

		static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		}
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!box.enabled)
					continue;
				Vector3 scale = box.transform.lossyScale;
				Vector3 center = box.transform.position + box.transform.rotation * Vector3.Scale(scale, box.center);
				// The box stays aligned to the world axes even when its transform is rotated,
				// while Unity's box colliders turn with the transform.
				Vector3 half = Vector3.Scale(scale, box.size) * 0.5f;
				float distance;
				if (Hit(ray, center, new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)), out distance))
				{
					RaycastHit hit = new RaycastHit();
					hit.transform = box.transform;
					hit.distance = distance;
					hits.Add(hit);
				}
			}
			return hits.ToArray();
		}

		static bool Hit(Ray ray, Vector3 center, Vector3 half, out float distance)
		{
			float near = 0f;
			float far = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] min = { center.x - half.x, center.y - half.y, center.z - half.z };
			float[] max = { center.x + half.x, center.y + half.y, center.z + half.z };
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i];
				float t2 = (max[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
					return false;
			}
			// A ray that starts inside a box hits it at distance 0 here, while Unity's raycasts
			// skip colliders the ray starts inside.
			distance = near;
			return true;
		}
	}
}
