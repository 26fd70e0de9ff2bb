/*
 * Activates each child of states named state and deactivates every other child.
 */
using UnityEngine;

public class DownloadAccess : MonoBehaviour {
  public Transform states;

	public void GoToState(string state) {
    foreach(Transform t in states) {
      if(t.name == state) {
        t.gameObject.SetActive(true);
      }else {
        t.gameObject.SetActive(false);
      }
    }
  }
}
