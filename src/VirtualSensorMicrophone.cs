/*
 * A virtual sensor that, while toggled and enabled, copies the microphone level into one control
 * data slot each frame. It shows the level rounded and tweens a dial fill and a needle to match.
 * Its warning icon and settings description reflect whether a microphone is available.
 */
using UnityEngine;
using Holoville.HOTween;

public class VirtualSensorMicrophone : VirtualSensorComponent {

	tk2dTextMesh amount;
	Transform needle;
	Transform dial;
	
	private Quaternion readingRot;

	protected override void CustomizeSettings() {
		base.CustomizeSettings();
		settingsPopup.warningIcon.gameObject.SetActive(!BrainManager.Instance.microphoneAvailable);
		if (!BrainManager.Instance.microphoneAvailable) {
			settingsPopup.descriptionTextMesh.text = settingsDescriptionDisabled;
		}
	}

	public override void SetupForMap(ControlMap map) {

		if (_setup) {

			// Needle and Fill must both be children of Dial, and an Amount child must also exist,
			// or these lookups fail.
			needle = transform.FindChild("Dial").FindChild("Needle");
			dial = transform.FindChild("Dial").FindChild("Fill");
			
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			_enabled = true;
		}
		base.SetupForMap(map);
	}

	protected override void UpdateValue() {
		Debug.Log("UpdateValue");
		Debug.Log(controlData);
		Debug.Log(controlData.Length);

		// Map Scripting
		controlData[0].name = nameTextEntry.textValue;
		

		base.UpdateValue();
	}

	void Update() {
		if (warningIcon != null) {
			warningIcon.gameObject.SetActive(!BrainManager.Instance.microphoneAvailable);
		}
		
		if (!_toggled) {
			return;
		}
		
		if (_enabled) {
			
			// Map Scripting
			controlData[0].value = BrainManager.Instance.microphoneLevel;

			UpdateReading(controlData[0].value);
		}
	}
	
	void UpdateReading(float sensorValue) {
		float fillValue = sensorValue / BrainManager.MaxSensorValue;
		amount.text = Mathf.Round(sensorValue).ToString();
		// The level maps to a turn of 0 to 180 degrees around Z; half of MaxSensorValue gives 90
		// degrees.
		readingRot = Quaternion.Euler(0, 0, fillValue * 180);
		// Both tweens last 0.1 seconds and are started every frame, each aiming at the newest
		// reading.
		HOTween.To(dial, 0.1f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localRotation", readingRot));
		HOTween.To(needle, 0.1f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localRotation", readingRot));
	}
}
