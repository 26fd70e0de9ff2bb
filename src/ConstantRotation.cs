/*
 * Spins the object about its z axis at speed degrees per second, negatively by default and
 * positively when left is true.
 */
using UnityEngine;
using System.Timers;

# region Description Notes

/*
 
  A helper class to drive a rotation 
 
 */

# endregion

public class ConstantRotation : MonoBehaviour
{
    public bool left = false;
    public float speed = 500;
    
    void Update()
    {
        if(!left)
        { transform.Rotate(0, 0, -speed * Time.deltaTime); }
        else
        { transform.Rotate(0, 0, speed * Time.deltaTime); }
    }
}
