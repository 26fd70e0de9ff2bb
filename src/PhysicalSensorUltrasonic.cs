/*
 * Displays an ultrasonic distance reading. The settings offer ports 0 to 5, and each Update shows
 * the selected port's rounded value and sets the height of the Fill sprite to match.
 */
using UnityEngine;

public class PhysicalSensorUltrasonic : PhysicalSensorComponent
{
	private tk2dTextMesh sensor;
	private tk2dTextMesh amount;
	private tk2dSlicedSprite fill;
	private float fillVal;
	
	protected override void CustomizeSettings(){
		OptionData[] data = new OptionData[6];
		for(int i=0,l=data.Length;i<l;i++){
			data[i].label = i.ToString();
			data[i].value = i;
		}
		
		dropdown = settingsPopup.AddDropdown(data, 110);
		dropdown.OnChangeCallback += HandleDropdownChange;
		
		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions : settingsDescription;
		
		LoadSettings();
	}
	
	public override void SetupForMap(ControlMap map){
		if(_setup){
		
			sensor = transform.FindChild("Sensor").GetComponent<tk2dTextMesh>();
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			fill = transform.FindChild("Fill").GetComponent<tk2dSlicedSprite>();
			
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
		
		// Readings from 0 to 200 map to a fraction from 0 to 1. Anything above 200 fills fully,
		// and negative readings give zero.
		float desiredFillVal = Mathf.Clamp01(sensorValue / 200.0f);
		
		// Fill height runs from 0 to 155: a reading of 50 gives 0.25 * 155 = 38.75, rounded to 39.
		fillVal = Mathf.Round(desiredFillVal * 155);
		
		amount.text = Mathf.Round(sensorValue).ToString();
		fill.dimensions = new Vector2(fill.dimensions.x,fillVal);
	}
	
	public override void GenerateInit ()
	{
		CodeGenerator.AddUltrasonic((int)dropdown.selectedData.value);
		base.GenerateInit();
	}
}
