/*
 * Stops the attached toggle button from switching when the pointer is dragged. Once the object has
 * moved more than moveThreshold units since the press, the toggle component is disabled, and it is
 * enabled again on release.
 */
using UnityEngine;

public class HaltToggle : MonoBehaviour 
{
    private tk2dUIToggleButton toggleBtn;
    private tk2dUIItem item;
    private bool isDown;

    private Vector3 startPos;
    private float moveThreshold = 5f;

    void Start()
    {
        item = gameObject.GetComponent<tk2dUIItem>();
        toggleBtn = gameObject.GetComponent<tk2dUIToggleButton>();
        item.OnDownUIItem += HandleDown;
        item.OnReleaseUIItem += HandleUp;
    }

    void HandleDown(tk2dUIItem clickedItem)
    {
        isDown = true;
        startPos = transform.position;
    }

    void HandleUp(tk2dUIItem clickedItem)
    {
        isDown = false;
        toggleBtn.enabled = true;
    }

    void Update()
    {
        if(isDown && Vector3.Distance(transform.position, startPos) > moveThreshold)
        {
            toggleBtn.enabled = false;
        }
    }
}
