/*
 * Infrared sensor widget that, once set up, reads the selected port from BrainManager every frame.
 * It shows the port and the rounded reading, and brightens a light sprite in proportion to the
 * reading.
 */
using UnityEngine;

public class PhysicalSensorIR : PhysicalSensorComponent 
{
	public override void SetupForMap (ControlMap map)
	{
		// The child lookups must run before base.SetupForMap, which clears _setup; they also
		// switch on per-frame polling in Update.
		if(_setup)
		{
			sensor = transform.FindChild("Sensor").GetComponent<tk2dTextMesh>();
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			lightSprite = transform.FindChild("Light").GetComponent<tk2dSlicedSprite>();

			_enabled = true;
		}

		base.SetupForMap (map);
	}

	private tk2dTextMesh sensor;
	private tk2dTextMesh amount;

	private tk2dSlicedSprite lightSprite;

	private float lightVal;

	private void Update()
	{
		if(_enabled)
		{
			UpdateReading(BrainManager.Instance.GetSensorValue((int)dropdown.selectedData.value));
		}
	}

	private void UpdateReading(float sensorValue)
	{
		sensor.text = dropdown.selectedData.value.ToString();

		// Reading as a rounded percentage of MaxSensorValue; at half of it lightVal is 50 and v is
		// 0.3 + 0.7 × 0.5 = 0.65. Brightness therefore runs from 0.3 at zero up to 1.0 at the
		// maximum.
		lightVal = Mathf.Round(sensorValue / BrainManager.MaxSensorValue * 100);

		amount.text = Mathf.Round(sensorValue).ToString();

		float v = 0.3f + 0.7f * (Mathf.Round(lightVal) / 100);
		lightSprite.color = new Color(v, v, v, 1);
	}

	/// <summary>
	/// Registers the selected port as an analog input with CodeGenerator.
	/// </summary>
	public override void GenerateInit()
	{
		CodeGenerator.AddAnalog((int)dropdown.selectedData.value);

		base.GenerateInit();
	}
}
