/*
 * Applies fixed frame-rate and render settings at startup and picks a quality level from the
 * camera's resolution.
 */
using UnityEngine;

public class InitController : MonoBehaviour {

	public tk2dCamera cam;

	void Start () {
		Application.targetFrameRate = 60;
		Debug.Log ("cam.TargetResolution: " + cam.TargetResolution);
		Application.runInBackground = false;
		QualitySettings.vSyncCount = 0;
		QualitySettings.antiAliasing = 0;
		
		// Level 1 only when the target height is at least the native height.
		if(cam.TargetResolution.y >= cam.nativeResolutionHeight)
		{
			QualitySettings.SetQualityLevel(1);
		}
		else
		{
			QualitySettings.SetQualityLevel(0);
		}
		
		Debug.Log ("Quality: " + QualitySettings.GetQualityLevel());
	}
}
