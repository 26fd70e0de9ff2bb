/*
 * Moves this object each frame to the world point under the mouse.
 */
using UnityEngine;

public class MousePosition : MonoBehaviour {

    public Camera cam;

    void Update()
    {
        transform.position = cam.ScreenToWorldPoint(Input.mousePosition);
    }
}
