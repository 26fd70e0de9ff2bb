/*
 * Turns dragging a knob into two sensor channels. SetupForMap, when _setup is set, finds the
 * Amount label and Knob children, hooks press and release, and applies the current mode. A press
 * records where the knob and the window pointer stand. While the press is held in Interactive
 * mode, Update moves the knob by the pointer's travel since the press, clamps it to ±180 local
 * units on the allowed axes, and maps its local x and y into controlData[0] and [1], writing
 * controlData[2] as 0.
 */
using UnityEngine;

public class UserControlLines : UserControlComponent
{
	public bool horizontal;
	public bool vertical;
	
	private TitleUIManager manager;
	private Vector2 windowStart = Vector2.zero;
	private Vector3 knobStart = Vector3.zero;
	
	private bool knobDrag;
	
	/// <summary>
	/// Half-range of knob travel in local units on each axis; the knob is clamped to
	/// -extents..+extents.
	/// </summary>
	private float extentsX, extentsY;
	
	private tk2dUIItem knob;
	private tk2dTextMesh amount;
	
	public UserControlLines()
	{
		
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			// Children must be found before AdjustForMode, which switches the knob's collider.
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			
			knob = transform.FindChild("Knob").GetComponent<tk2dUIItem>();
			
			knob.OnDownUIItem += HandleDown;
			knob.OnReleaseUIItem += HandleUp;
			
			extentsX = 180f;
			extentsY = 180f;
			
			_enabled = true;
			AdjustForMode();
		}
		
		base.SetupForMap(map);
	}
	
	protected override void UpdateValue()
	{
		// The name from the settings text entry labels three channels with _X, _Y and _Z suffixes,
		// so controlData must hold at least three entries.
		controlData[0].name = nameTextEntry.textValue + "_X";
		controlData[1].name = nameTextEntry.textValue + "_Y";
		controlData[2].name = nameTextEntry.textValue + "_Z";
		
		base.UpdateValue();
	}
	
	void HandleDown(tk2dUIItem clickedItem)
	{
		// Both start points are captured so later frames can add the pointer's displacement since
		// the press to the knob's starting world position.
		knobStart = knob.transform.position;
		windowStart = manager.currWindowMove;
		knobDrag = true;
	}
	
	void HandleUp(tk2dUIItem clickedItem)
	{
		knobDrag = false;
	}
	
	void Update()
	{
		if (_enabled)
		{
			// The label shows rounded local coordinates whenever the control is enabled, in either
			// mode.
			amount.text = "X: " + Mathf.Round(knob.transform.localPosition.x) + ", Y: " + Mathf.Round(knob.transform.localPosition.y);
		}
		
		if (_mode == ControlsMode.Interactive)
		{
			UpdateReading();
		}
	}
	
	private void UpdateReading()
	{
		if (knobDrag)
		{
			// Displacement comes from manager.currWindowMove and is applied to the world position;
			// the clamping below works in local space.
			Vector2 diff = manager.currWindowMove - windowStart;
			knob.transform.position = knobStart + new Vector3(diff.x, diff.y, 0f);
			
			if (vertical && horizontal)
			{
				// With both axes free, x and y are each clamped on their own, keeping the knob
				// inside the ±extents square.
				if (knob.transform.localPosition.x < -extentsX)
				{
					knob.transform.localPosition = new Vector3(-extentsX, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.x > extentsX)
				{
					knob.transform.localPosition = new Vector3(extentsX, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.y < -extentsY)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, -extentsY, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.y > extentsY)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, extentsY, knob.transform.localPosition.z);
				}
			}
			
			else if (vertical)
			{
				// Vertical only: world x is pinned back to its value at press, then y is clamped.
				knob.transform.position = new Vector3(knobStart.x, knob.transform.position.y, knob.transform.position.z);

				if (knob.transform.localPosition.y < -extentsY)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, -extentsY, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.y > extentsY)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, extentsY, knob.transform.localPosition.z);
				}
			}
			
			else if (horizontal)
			{
				// Horizontal only: world y is pinned to its value at press, then x is clamped. If
				// neither flag is set, the knob follows the pointer with no pinning or clamping.
				knob.transform.position = new Vector3(knob.transform.position.x, knobStart.y, knob.transform.position.z);

				if (knob.transform.localPosition.x < -extentsX)
				{
					knob.transform.localPosition = new Vector3(-extentsX, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.x > extentsX)
				{
					knob.transform.localPosition = new Vector3(extentsX, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
			}
			
			// Local position maps linearly onto 0..MaxSensorValue and the int cast truncates: with
			// extents 180, x = -180 gives 0, x = 0 gives half of MaxSensorValue, x = 180 gives
			// MaxSensorValue. These channels are only written while dragging.
			controlData[0].value = (int)((knob.transform.localPosition.x + extentsX) / (extentsX * 2f) * BrainManager.MaxSensorValue);
			controlData[1].value = (int)((knob.transform.localPosition.y + extentsY) / (extentsY * 2f) * BrainManager.MaxSensorValue);
			controlData[2].value = 0;
		}
	}
	
	public void InteractiveMode()
	{
		// The body's collider is turned off so presses reach the knob; EditMode swaps the two
		// back.
		collider.enabled = false;
		knob.collider.enabled = true;
	}
	
	public void EditMode()
	{
		collider.enabled = true;
		knob.collider.enabled = false;
	}
	
	protected override void AdjustForMode()
	{
		// Before setup _enabled is false and knob is unassigned, so the mode switch is skipped.
		if (_enabled)
		{
			switch (_mode)
			{
				case ControlsMode.Interactive:
					InteractiveMode();
					break;
				
				case ControlsMode.Edit:
					EditMode();
					break;
			}
		}
	}
}
