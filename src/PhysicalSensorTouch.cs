/*
 * Shows a touch sensor as pressed or released. Each frame, Update reads the selected port from
 * BrainManager, and UpdateReading writes the port number and switches the On and Off children.
 */
using UnityEngine;

public class PhysicalSensorTouch : PhysicalSensorComponent
{
	private tk2dTextMesh sensor;
	private GameObject On;
	private GameObject Off;
	
	public override void SetupForMap(ControlMap map){
		if(_setup){
			On = transform.FindChild("On").gameObject;
			Off = transform.FindChild("Off").gameObject;
			sensor = transform.FindChild("Sensor").GetComponent<tk2dTextMesh>();
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
	}
	
	void Update(){
		if(_enabled){
			UpdateReading(BrainManager.Instance.GetSensorValue((int)dropdown.selectedData.value));
		}
	}
	
	private void UpdateReading(float sensorValue){
		sensor.text = dropdown.selectedData.value.ToString();
		// Only readings strictly above 512 count as pressed, so 512 itself shows Off. Switching
		// only on a change avoids calling SetActive every frame.
		if(sensorValue > 512){
			if(!On.activeSelf){
				On.SetActive(true);
				Off.SetActive(false);
			}
		}else{
			if(!Off.activeSelf){
				On.SetActive(false);
				Off.SetActive(true);
			}
		}
	}
	
	public override void GenerateInit ()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInit();
	}
}
