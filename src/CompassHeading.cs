/*
 * Each frame counter-rotates this object by its parent's local z angle, cancelling the parent's
 * spin about z.
 */
using UnityEngine;

public class CompassHeading : MonoBehaviour 
{
	void Update()
	{
		transform.localRotation = Quaternion.Euler(0f, 0f, -transform.parent.localRotation.eulerAngles.z);
	}
}
