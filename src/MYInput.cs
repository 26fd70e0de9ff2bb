/*
 * Declares a MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class MYInput : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
    }
}
