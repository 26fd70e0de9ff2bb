/*
 * Makes a spring-back joystick that reports stick offset as X and Y control values. A press stops
 * any return tween and records the start point. The stick then follows either the pressing finger,
 * found by its fingerId and converted through the window camera, or the pointer's
 * manager.currWindowMove. It is held inside a circle of radius 55, and each reading is offset / 55
 * * BrainManager.MaxSensorValue, so the values run from minus to plus the maximum. On release the
 * stick eases back to the centre; readings follow it until the tween ends and then read 0.
 */
using UnityEngine;
using Holoville.HOTween;

public class UserControlJoystick : UserControlComponent
{	
	private TitleUIManager manager;
	private tk2dTextMesh amount;
	private bool stickDrag;
	private Tweener stickTween;
	private tk2dUIItem stick;
	private Vector2 windowStart = Vector2.zero;
	private Vector3 stickStart = Vector3.zero;
	/// <summary>
	/// Radius in local units of the circle the stick is kept within, and also the offset that gives
	/// a full reading.
	/// </summary>
	private float edgeDistance = 55;
	
	public override void SetupForMap (ControlMap map)
	{
		if(_setup){
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			stick = transform.FindChild("Stick").GetComponent<tk2dUIItem>();
			stick.OnDownUIItem += HandleDown;
			stick.OnReleaseUIItem += HandleUp;
			
			_enabled = true;
			
			AdjustForMode();
		}

		base.SetupForMap (map);
	}
	
	protected override void UpdateValue(){
		controlData[0].name = nameTextEntry.textValue + "_X";
		controlData[1].name = nameTextEntry.textValue + "_Y";
		
		base.UpdateValue();
	}
	
	private void HandleDown(tk2dUIItem clickedItem){
		// Stops a return tween that may still be running so it does not fight the drag; stickTween
		// is null before the first release.
		HOTween.Kill(stickTween);
		stickStart = stick.transform.position;
		stickDrag = true;
		
		// With touches present, the drag is tied to this press's finger id and starts from its
		// touch point in world space; otherwise touchID -1 marks a pointer drag tracked through
		// manager.currWindowMove.
		if(Input.touches.Length>0){
			touchID = clickedItem.Touch.fingerId;
			windowStart = manager.WindowCamera.camera.ScreenToWorldPoint(clickedItem.Touch.position);
		}else{
			touchID = -1;
			windowStart = manager.currWindowMove;
		}
	}
	
	private void HandleUp(tk2dUIItem clickedItem){
		stickDrag = false;
		
		// Eases the stick back to the centre over 0.25 s, keeping its z.
		stickTween = HOTween.To(stick.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", new Vector3(0,0,stick.transform.localPosition.z)));
	}
	
	void Update(){
		if(stickDrag && _mode == ControlsMode.Interactive){
			
			Touch thisTouch = touchWithID(touchID);
			
			Vector2 diff;
			
			// The touch path is used only when some touch exists and the tracked one has a
			// non-negative finger id; otherwise the pointer's movement is used.
			if(Input.touches.Length>0 && thisTouch.fingerId>=0){
				diff = manager.WindowCamera.camera.ScreenToWorldPoint(thisTouch.position) - (Vector3)windowStart;
			}else{
				diff = manager.currWindowMove - windowStart;
			}
			
			stick.transform.position = stickStart + new Vector3(diff.x,diff.y,0);
			
			Vector2 normal = (Vector2)stick.transform.localPosition - new Vector2(0,0);
			normal.Normalize();
			
			float dist = Vector2.Distance(stick.transform.localPosition, new Vector2(0,0));
			
			// Clamps to the circle: local (66, 88) lies 110 from the centre, so it becomes the
			// direction (0.6, 0.8) times 55, that is (33, 44).
			if(dist > edgeDistance){
				Vector2 final = normal * edgeDistance;
				stick.transform.localPosition = new Vector3(final.x,final.y,stick.transform.localPosition.z);
			}
		}
		
		if(_mode == ControlsMode.Interactive){
			// Values track the stick while it is dragged and during the return tween, so they fall
			// to 0 with it. For example, (33, 44) gives 0.6 and 0.8 of the maximum, truncated, and
			// left or down give negative values.
			if(stickDrag || HOTween.IsTweening(stick.transform)){
				controlData[0].value = (int)((stick.transform.localPosition.x / edgeDistance) * BrainManager.MaxSensorValue);
				controlData[1].value = (int)((stick.transform.localPosition.y / edgeDistance) * BrainManager.MaxSensorValue);
			}else{
				controlData[0].value = 0;
				controlData[1].value = 0;
			}
		}
		
		if(amount != null){
			amount.text = "X: " + controlData[0].value + ", Y: " + controlData[1].value;
		}
	}
	
	/// <summary>
	/// Interactive mode lets only the stick take presses; edit mode gives them to the control's own
	/// collider instead.
	/// </summary>
	public void InteractiveMode(){
		collider.enabled = false;
		stick.collider.enabled = true;
	}
	public void EditMode(){
		collider.enabled = true;
		stick.collider.enabled = false;
	}
	
	protected override void AdjustForMode ()
	{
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
