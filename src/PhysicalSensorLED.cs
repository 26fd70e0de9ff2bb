/*
 * Shows a digital reading as an on/off light. Each frame, Update reads the selected port's value
 * from BrainManager, and UpdateReading shows the port number and switches between the On and Off
 * children.
 */
using UnityEngine;

public class PhysicalSensorLED : PhysicalSensorComponent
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
		// Any positive reading counts as on, and zero or a negative reading shows Off. SetActive
		// is called only when the state changes, not every frame.
		if(sensorValue > 0){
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
		CodeGenerator.AddLight((int)dropdown.selectedData.value);
		base.GenerateInit();
	}
}
