/*
 * A one-axis slider whose knob travels from 0 to the base sprite's full width in local units and
 * whose position sets controlData[0]. SetupForMap finds the label, base, fill and knob children,
 * empties the fill and measures the travel. A press records the knob's world position and a
 * pointer start, taken from the pressing touch when any touches exist and otherwise from the
 * window manager's pointer. While dragging in Interactive mode, UpdateReading moves, pins and
 * clamps the knob and clips the fill to the same share; Update turns the knob position into the
 * shown number and stored value on every enabled frame.
 */
using UnityEngine;

public class UserControlSlide : UserControlComponent
{
	public bool horizontal;
	public bool vertical;
	
	private TitleUIManager manager;
	private Vector2 windowStart = Vector2.zero;
	private Vector3 knobStart = Vector3.zero;
	
	private bool knobDrag;
	
	/// <summary>
	/// Length of knob travel: twice the x half-extent of the base sprite's bounds, that is its full
	/// width; a vertical slider uses this same width as its travel.
	/// </summary>
	private float extents;
	
	private tk2dSprite bg;
	private tk2dClippedSprite fill;
	private tk2dUIItem knob;
	private tk2dTextMesh amount;
	
	public UserControlSlide()
	{
		
	}
	
	public override void SetupForMap(ControlMap map)
	{
		if (_setup)
		{
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			
			amount = transform.FindChild("Knob").FindChild("Box").FindChild("Amount").GetComponent<tk2dTextMesh>();
			
			bg = transform.FindChild("Base").GetComponent<tk2dSprite>();
			fill = transform.FindChild("Base").FindChild("Fill").GetComponent<tk2dClippedSprite>();
			knob = transform.FindChild("Knob").GetComponent<tk2dUIItem>();
			
			knob.OnDownUIItem += HandleDown;
			knob.OnReleaseUIItem += HandleUp;
			
			// A clip width of 0 hides the fill until a value is loaded or the knob is dragged.
			fill.ClipRect = new Rect(0.0f, 0.0f, 0.0f, 1.0f);
			extents = bg.GetBounds().extents.x * 2f;
			
			_enabled = true;
			AdjustForMode();
		}
		
		base.SetupForMap(map);
	}
	
	public override void LoadSettings()
	{
		base.LoadSettings();
		
		// The knob sits at the loaded value's share of the travel, so Update reads it back.
		float share = controlData[0].value / 1023f;
		
		if (vertical)
		{
			knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, share * extents, knob.transform.localPosition.z);
		}
		
		else if (horizontal)
		{
			knob.transform.localPosition = new Vector3(share * extents, knob.transform.localPosition.y, knob.transform.localPosition.z);
		}
		
		// The fill's clip width follows the same share, so a value of 0 shows none of it and 1023
		// shows all of it.
		fill.ClipRect = new Rect(0.0f, 0.0f, share, 1.0f);
	}
	
	protected override void UpdateValue()
	{
		controlData[0].name = nameTextEntry.textValue;
		base.UpdateValue();
	}
	
	void HandleDown(tk2dUIItem clickedItem)
	{
		knobStart = knob.transform.position;
		knobDrag = true;
		
		if (Input.touches.Length > 0)
		{
			// The pressing finger is remembered so the drag follows that touch; -1 marks pointer
			// input read through manager.currWindowMove.
			touchID = clickedItem.Touch.fingerId;
			// The touch's screen position is converted to world space with the window camera, to
			// match the knob's world position.
			windowStart = manager.WindowCamera.camera.ScreenToWorldPoint(clickedItem.Touch.position);
		}
		
		else
		{
			touchID = -1;
			windowStart = manager.currWindowMove;
		}
	}
	
	void HandleUp(tk2dUIItem clickedItem)
	{
		knobDrag = false;
	}
	
	void Update()
	{
		if (_enabled)
		{
			if (vertical)
			{
				// The value is derived from the knob, not stored separately: with extents 400 and
				// local y 200, the text becomes round(0.5 × MaxSensorValue) and that same number
				// is parsed back into controlData[0]. If both flags are set, the horizontal
				// reading is written last and wins.
				amount.text = Mathf.Round(knob.transform.localPosition.y / extents * BrainManager.MaxSensorValue).ToString();
				controlData[0].value = int.Parse(amount.text);
			}
			
			if (horizontal)
			{
				amount.text = Mathf.Round(knob.transform.localPosition.x / extents * BrainManager.MaxSensorValue).ToString();
				controlData[0].value = int.Parse(amount.text);
			}
			
			if (_mode == ControlsMode.Interactive)
			{
				UpdateReading();
			}
		}
	}
	
	private void UpdateReading()
	{
		if (knobDrag)
		{
			Vector2 diff;
			Touch touch = touchWithID(touchID);
			
			// The touch path is taken only when touches exist and the looked-up touch has a
			// non-negative finger id; otherwise the window pointer's travel is used.
			if (Input.touches.Length > 0 && touch.fingerId >= 0)
			{
				diff = (Vector2)manager.WindowCamera.camera.ScreenToWorldPoint(touch.position) - windowStart;
			}
			
			else
			{
				diff = manager.currWindowMove - windowStart;
			}
			
			knob.transform.position = knobStart + new Vector3(diff.x, diff.y, 0f);
			
			if (vertical)
			{
				// World x is pinned to its value at press so the knob moves only along y, then y
				// is clamped to 0..extents.
				knob.transform.position = new Vector3(knobStart.x, knob.transform.position.y, knob.transform.position.z);

				if (knob.transform.localPosition.y < 0.0f)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, 0.0f, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.y > extents)
				{
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x, extents, knob.transform.localPosition.z);
				}
				
				// The fill is clipped to the knob's share of travel through the clip rectangle's
				// width, even for a vertical slider.
				fill.ClipRect = new Rect(0.0f, 0.0f, knob.transform.localPosition.y / extents, 1.0f);
			}
			
			else if (horizontal)
			{
				// Same as the vertical branch with the axes swapped.
				knob.transform.position = new Vector3(knob.transform.position.x, knobStart.y, knob.transform.position.z);

				if (knob.transform.localPosition.x < 0.0f)
				{
					knob.transform.localPosition = new Vector3(0.0f, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
				
				if (knob.transform.localPosition.x > extents)
				{
					knob.transform.localPosition = new Vector3(extents, knob.transform.localPosition.y, knob.transform.localPosition.z);
				}
				
				fill.ClipRect = new Rect(0.0f, 0.0f, knob.transform.localPosition.x / extents, 1.0f);
			}
		}
	}
	
	public void InteractiveMode()
	{
		// Only the knob takes presses here; EditMode gives them back to the body.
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
