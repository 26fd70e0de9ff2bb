/*
 * Shows the device accelerometer as a circle offset inside a ring. When the sensor is toggled and
 * set up, Update copies BrainManager's X and Y readings into controlData[0] and [1] and passes
 * them to UpdateReading, which moves the circle, resizes four guide lines around it, fades and
 * turns a shadow, and writes the label. The warning icon follows accelerometer availability every
 * frame, even while the sensor is not toggled.
 */
using UnityEngine;

public class VirtualSensorAccelerometer : VirtualSensorComponent
{
	tk2dTextMesh amount;
	
	Transform circle;
	Transform shadow;
	
	protected override void CustomizeSettings()
	{
		base.CustomizeSettings();
		
		// In the settings popup, the warning shows and the description switches to the disabled
		// text when no accelerometer is available.
		settingsPopup.warningIcon.gameObject.SetActive(!BrainManager.Instance.accelerometerAvailable);

		if (!BrainManager.Instance.accelerometerAvailable)
		{
			settingsPopup.descriptionTextMesh.text = settingsDescriptionDisabled;
		}
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			
			circle = transform.FindChild("BG").FindChild("Circle");
			shadow = transform.FindChild("Shadow");
			
			_enabled = true;
		}
		
		base.SetupForMap(map);
	}
	
	protected override void UpdateValue()
	{
		controlData[0].name = nameTextEntry.textValue + "_X";
		controlData[1].name = nameTextEntry.textValue + "_Y";
		
		base.UpdateValue();
	}
	
	void Update()
	{
		if (warningIcon != null) warningIcon.gameObject.SetActive(!BrainManager.Instance.accelerometerAvailable);
		
		if (!_toggled) { return; }
		
		if (_enabled)
		{
			controlData[0].value = BrainManager.Instance.accelerometerX;
			controlData[1].value = BrainManager.Instance.accelerometerY;
			
			// The stored channel values are what gets drawn, so the display matches controlData.
			UpdateReading( controlData[0].value, controlData[1].value );
		}
	}
	
	private void UpdateReading(float inputAccelX, float inputAccelY)
	{
		// Radius in local units that the circle may move from the centre; full-scale input reaches
		// it.
		int circleMax = 150;
		
		float offsetFactor = 1f;
		
		float offsetX = inputAccelX / BrainManager.MaxSensorValue * circleMax;
		float offsetY = inputAccelY / BrainManager.MaxSensorValue * circleMax;
		
		float offsetLength = Mathf.Sqrt( offsetX * offsetX + offsetY * offsetY );
		
		// A longer offset is scaled back onto the radius: both inputs at MaxSensorValue give (150,
		// 150), length about 212, factor about 0.707, final offset about (106, 106).
		if ( offsetLength > circleMax )
		{
			offsetFactor = circleMax / offsetLength;
		}
		
		float finalOffsetX = offsetX * offsetFactor;
		float finalOffsetY = offsetY * offsetFactor;
		
		// MoveTowards limits the circle to 10 units per frame, so the display eases toward the
		// target.
		circle.transform.localPosition = Vector3.MoveTowards(circle.transform.localPosition, new Vector3(finalOffsetX, finalOffsetY, circle.transform.localPosition.z), 10);
		// Each guide line is 200 units long, shortened or lengthened by the circle's current
		// offset on its axis: moving the circle up by 50 makes Up 150 and Down 250.
		circle.transform.FindChild("Up").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(2f, (200f - circle.transform.localPosition.y));
		circle.transform.FindChild("Down").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(2f, (200f + circle.transform.localPosition.y));
		circle.transform.FindChild("Left").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(2f, (200f + circle.transform.localPosition.x));
		circle.transform.FindChild("Right").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(2f, (200f - circle.transform.localPosition.x));
		
		float distanceToCenter = Vector2.Distance(new Vector2(0f, 0), circle.transform.localPosition);
		
		tk2dSprite shadowGraphic = shadow.FindChild("Graphic").GetComponent<tk2dSprite>();
		
		// Shadow alpha grows with the circle's actual, eased distance from centre and reaches 1 at
		// the 150 radius.
		shadowGraphic.color = new Color(1, 1, 1, distanceToCenter / 150);
		
		// And finally, the outline of the circle will change location accordingly.
		
		float atan2 = Mathf.Atan2(finalOffsetY, finalOffsetX) * Mathf.Rad2Deg;
		
		// Atan2 gives the target offset's angle from +x; subtracting 90° makes an angle of 0 point
		// along +y.
		shadow.transform.localRotation = Quaternion.Euler(0f, 0f, atan2 - 90f);
		
		amount.text = "X: " + (int)inputAccelX + ", Y: " + (int)inputAccelY;
	}
}
