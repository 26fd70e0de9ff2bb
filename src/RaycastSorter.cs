using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders raycast hits nearest first, by their distance along the ray.
/// </summary>
public class RaycastSorter : IComparer<RaycastHit> {
	public int Compare(RaycastHit a, RaycastHit b) {
		return a.distance.CompareTo(b.distance);
	}
}
