/*
 * Displays an analog light reading. CustomizeSettings offers ports 0 to 5, and SetupForMap finds
 * the text and sprite children. Each Update then pulls the selected port's value to show the raw
 * amount and tint the Light sprite.
 */
using UnityEngine;

public class PhysicalSensorLight : PhysicalSensorComponent
{
	private tk2dTextMesh sensor;
	private tk2dTextMesh amount;
	private tk2dSlicedSprite lightSprite;
	
	protected override void CustomizeSettings(){
		OptionData[] data = new OptionData[6];
		for(int i=0,l=data.Length;i<l;i++){
			data[i].label = i.ToString();
			data[i].value = i;
		}
		
		dropdown = settingsPopup.AddDropdown(data, 110);
		dropdown.OnChangeCallback += HandleDropdownChange;
		
		settingsPopup.descriptionTextMesh.text = dropdown.data.Length == 0 ? settingsDescriptionNoOptions : settingsDescription;
		
		// Runs after the dropdown is built, so a saved port choice is applied to it.
		LoadSettings();
	}
	
	public override void SetupForMap(ControlMap map){
		if(_setup){
		
			sensor = transform.FindChild("Sensor").GetComponent<tk2dTextMesh>();
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			lightSprite = transform.FindChild("Light").GetComponent<tk2dSlicedSprite>();
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
	}
	
	private float lightVal;
	void Update(){
		if(_enabled){
			UpdateReading(BrainManager.Instance.GetSensorValue((int)dropdown.selectedData.value));
		}
	}
	
	private void UpdateReading(float sensorValue){
		sensor.text = dropdown.selectedData.value.ToString();
		// Scales the reading to a rounded percentage of MaxSensorValue; a reading at half the
		// maximum gives 50.
		lightVal = Mathf.Round(sensorValue / BrainManager.MaxSensorValue * 100);
		amount.text = Mathf.Round(sensorValue).ToString();
		// Maps the percentage to a gray from 0.3 up, so the sprite never goes fully black: 50
		// gives 0.3 + 0.7 * 0.5 = 0.65.
		float color = 0.3f + 0.7f * (Mathf.Round(lightVal) / 100.0f);
		lightSprite.color = new Color(color, color, color, 1);
	}
	
	public override void GenerateInit ()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);
		base.GenerateInit();
	}
}
