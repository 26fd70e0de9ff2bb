/*
 * Toggles the renderer's visibility, keeping each state until more than 0.3 seconds of frame time
 * have built up, then flipping it.
 */
using UnityEngine;

public class Blink : MonoBehaviour {
	float stateTime = 0;
	bool on = false;
	float onTime = 0.3f;
	float offTime = 0.3f;

	void Update () {
		if (on) {
			if (stateTime > onTime) {
				on = false;
				stateTime = 0;
			}
		} else {
			if (stateTime > offTime) {
				on = true;
				stateTime = 0;
			}
		}
		renderer.enabled = on;
		stateTime += Time.deltaTime;
	}
}
