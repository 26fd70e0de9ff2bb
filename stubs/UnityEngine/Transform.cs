// Stand-in for Unity's UnityEngine.Transform (the engine is not on this machine): the hierarchy with
// children in order, lookups by path, and positions, rotations and scales through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentField;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentField; }
			set
			{
				// As in the engine, the object keeps its place in the world when it moves to a new parent.
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				bool wasActive = gameObject.activeInHierarchy;
				if (wasActive && value != null && !value.gameObject.activeInHierarchy)
					gameObject.Deactivate();
				AttachTo(value);
				localRotation = parentField == null ? worldRotation : Quaternion.Inverse(parentField.rotation) * worldRotation;
				localScale = parentField == null ? worldScale : Divide(worldScale, parentField.lossyScale);
				position = worldPosition;
				if (!wasActive)
					gameObject.Activate();
			}
		}

		internal void AttachTo(Transform newParent)
		{
			if (parentField != null)
				parentField.children.Remove(this);
			parentField = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}

		public int childCount { get { return children.Count; } }

		public IEnumerator GetEnumerator()
		{
			// Enumerates a copy of the children, so detaching children inside a foreach still
			// visits each one. Unity's enumerator reads the live children by index and skips some
			// in that case.
			return new List<Transform>(children).GetEnumerator();
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child && child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		public Vector3 lossyScale
		{
			get { return parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale); }
		}

		public Quaternion rotation
		{
			get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
			set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}

		public Vector3 position
		{
			get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
			set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
		}

		/// <summary>
		/// Internal here, while Unity's TransformPoint is public.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			return Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
