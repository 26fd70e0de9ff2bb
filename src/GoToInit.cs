/*
 * Loads the scene named Init as soon as this object starts.
 */
using UnityEngine;

public class GoToInit : MonoBehaviour {
	void Start(){
    Application.LoadLevel("Init");
  }
}
