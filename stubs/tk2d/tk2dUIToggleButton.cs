// Stand-in for 2D Toolkit's tk2dUIToggleButton (the toolkit is not on this machine).
// src only enables and disables it.
using UnityEngine;

public class tk2dUIToggleButton : MonoBehaviour
{
}
