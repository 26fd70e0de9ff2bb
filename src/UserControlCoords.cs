/*
 * Makes a draggable knob that reports its position as two control values, X in controlData[0] and
 * Y in controlData[1]. During a drag, the knob moves by how far manager.currWindowMove has shifted
 * since the press. It is then held to ±180 local units on each enabled axis, and each axis is
 * mapped onto 0..BrainManager.MaxSensorValue. When released, the knob stays put, and so do its
 * readings. Switching modes moves presses between the knob's collider and the control's own.
 */
using UnityEngine;

public class UserControlCoords : UserControlComponent
{
	public bool horizontal;
	public bool vertical;
	private TitleUIManager manager;
	private bool knobDrag;
	private Vector2 windowStart = Vector2.zero;
	private Vector3 knobStart = Vector3.zero;
	private tk2dUIItem knob;
	private tk2dTextMesh amount;
	
	private float extentsX;
	private float extentsY;
	
	public override void SetupForMap (ControlMap map)
	{
		// Child lookups by "Amount" and "Knob" and the handler hookups happen only when _setup is
		// set; AdjustForMode comes after _enabled is set, because it does nothing before that.
		if(_setup){
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			knob = transform.FindChild("Knob").GetComponent<tk2dUIItem>();
			knob.OnDownUIItem += HandleDown;
			knob.OnReleaseUIItem += HandleUp;
			
			// The knob may travel 180 local units each way from the centre on each axis.
			extentsX = 180;
			extentsY = 180;
			
			_enabled = true;
			
			AdjustForMode();
		}

		base.SetupForMap (map);
		
		// These starting readings come after base.SetupForMap, so they replace whatever that call
		// left in both entries.
		controlData[0].value = 512;
		controlData[1].value = 512;
	}
	
	protected override void UpdateValue(){
		// Both entries share the entered name and are told apart by the _X and _Y suffixes.
		controlData[0].name = nameTextEntry.textValue + "_X";
		controlData[1].name = nameTextEntry.textValue + "_Y";
		
		base.UpdateValue();
	}
	
	/// <summary>
	/// Records where the knob and the pointer were at the press; UpdateReading moves the knob by
	/// the pointer's travel since then.
	/// </summary>
	private void HandleDown(tk2dUIItem clickedItem){
		knobStart = knob.transform.position;
		windowStart = manager.currWindowMove;
		
		knobDrag = true;
	}
	
	private void HandleUp(tk2dUIItem clickedItem){
		knobDrag = false;
	}
	
	/// <summary>
	/// The label refreshes whenever the control is enabled, but the knob moves only in interactive
	/// mode.
	/// </summary>
	void Update(){
		if(_enabled){
			amount.text = "X: " + controlData[0].value + ", Y: " + controlData[1].value;
		}
		
		if(_mode == ControlsMode.Interactive){
			UpdateReading();
		}
	}
	
	private void UpdateReading(){
		if(knobDrag){
			Vector2 diff = manager.currWindowMove - windowStart;
		
			// The knob first follows the pointer freely in world space, then is clamped in local
			// space below.
			knob.transform.position = knobStart + new Vector3(diff.x,diff.y,0);
			
			// With both axes on, the knob is kept inside a square of ±extentsX by ±extentsY.
			if(vertical && horizontal){
				if(knob.transform.localPosition.x < -extentsX){
					knob.transform.localPosition = new Vector3(-extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.x > extentsX){
					knob.transform.localPosition = new Vector3(extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.y < -extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,-extentsY,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.y > extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,extentsY,knob.transform.localPosition.z);
				}
			}else if(vertical){
				// Vertical only: world X is put back to where it was at the press, so only Y
				// moves, and Y is then clamped.
				knob.transform.position = new Vector3(knobStart.x,knob.transform.position.y,knob.transform.position.z);
				if(knob.transform.localPosition.y < -extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,-extentsY,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.y > extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,extentsY,knob.transform.localPosition.z);
				}
			}else if(horizontal){
				// Horizontal only: world Y is put back to its press value and X is clamped.
				knob.transform.position = new Vector3(knob.transform.position.x,knobStart.y,knob.transform.position.z);
				if(knob.transform.localPosition.x < -extentsX){
					knob.transform.localPosition = new Vector3(-extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.x > extentsX){
					knob.transform.localPosition = new Vector3(extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
			}
			
			// Maps -extents..+extents onto 0..MaxSensorValue and truncates: x = 90 gives (90 +
			// 180) / 360 = 0.75 of the maximum, and x = -180 gives 0. With neither flag set the
			// knob is not clamped, so a reading can leave that range.
			controlData[0].value = (int)((knob.transform.localPosition.x + extentsX) / (extentsX * 2) * BrainManager.MaxSensorValue);
			controlData[1].value = (int)((knob.transform.localPosition.y + extentsY) / (extentsY * 2) * BrainManager.MaxSensorValue);
		}
	}
	
	/// <summary>
	/// In interactive mode only the knob takes presses; in edit mode the control's own collider
	/// takes them and the knob cannot be grabbed.
	/// </summary>
	public void InteractiveMode(){
		collider.enabled = false;
		knob.collider.enabled = true;
	}
	public void EditMode(){
		collider.enabled = true;
		knob.collider.enabled = false;
	}
	
	protected override void AdjustForMode ()
	{
		// Does nothing until setup has enabled the control; modes other than Interactive and Edit
		// leave the colliders unchanged.
		if(_enabled){
			switch(_mode){
			case ControlsMode.Interactive:
				InteractiveMode ();
				break;
			case ControlsMode.Edit:
				EditMode ();
				break;
			}
		}
	}
}
