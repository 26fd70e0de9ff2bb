/*
 * A virtual sensor that, while toggled and enabled, copies the device's latitude and longitude
 * into two control data slots each frame and shows them as text. Its warning icon and settings
 * description reflect whether GPS is available.
 */
using UnityEngine;

public class VirtualSensorGPS : VirtualSensorComponent {

	tk2dTextMesh amount;

	protected override void CustomizeSettings() {
		base.CustomizeSettings();
		settingsPopup.warningIcon.gameObject.SetActive(!BrainManager.Instance.gpsAvailable);
		if (!BrainManager.Instance.gpsAvailable) {
			settingsPopup.descriptionTextMesh.text = settingsDescriptionDisabled;
		}
	}

	public override void SetupForMap(ControlMap map) {
		// The child lookup and enabling happen only when _setup is true, and they happen before
		// the base setup runs.
		if (_setup) {
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			_enabled = true;
		}
		base.SetupForMap(map);
	}

	protected override void UpdateValue() {
		// Map Scripting
		controlData[0].name = nameTextEntry.textValue + "_LAT";
		controlData[1].name = nameTextEntry.textValue + "_LON";
		controlData[0].type = 1;
		controlData[1].type = 1;
		base.UpdateValue();
	}

	void Update() {
		if (warningIcon != null) {
			warningIcon.gameObject.SetActive(!BrainManager.Instance.gpsAvailable);
		}
		
		if (!_toggled) {
			return;
		}
		
		if (_enabled) {

			// Map Scripting
			controlData[0].value = BrainManager.Instance.gpsLatitude;
			controlData[1].value = BrainManager.Instance.gpsLongitude;

			controlData[0].type = 1;
			controlData[1].type = 1;

			// The shown values are the stored ones divided by 100000; for example, 4850000 is
			// shown as 48.5.
			UpdateReading((float)controlData[0].value / 100000f , (float)controlData[1].value / 100000f);
		}
	}
	
	void UpdateReading(float inputLat, float inputLong) {
		amount.text = "LAT: " + inputLat + System.Environment.NewLine + "LON: " + inputLong;
	}
}
