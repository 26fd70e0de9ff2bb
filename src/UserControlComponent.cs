using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Base for controls the user drives; it holds a name and the list of values the control sends.
/// </summary>
public class UserControlComponent : ControlComponent{
	public string defaultName = "CONTROL";
	protected TextEntry nameTextEntry;
	
	protected int touchID;
	/// <summary>
	/// Returns an empty Touch when no finger matches the id, so callers must look at fingerId
	/// before using it.
	/// </summary>
	protected Touch touchWithID(int id){
		foreach(Touch touch in Input.touches){
			if(touch.fingerId == id){
				return touch;
			}
		}
		
		return new Touch();
	}
	
	protected override void CustomizeSettings(){
		nameTextEntry = settingsPopup.AddTextEntry(TextEntry.CharacterSet.AlphaNumeric, "NAME", defaultName, 460, string.Empty);
		nameTextEntry.OnChangeCallback += HandleTextEntryChange;
		
		LoadSettings();
	}
	
	private void HandleTextEntryChange(TextEntry changedTextEntry){
		UpdateValue();
	}
	
	/// <summary>
	/// Rebuilds controlData from the saved array, so its length follows the saved entries, and
	/// every entry gets type 0.
	/// </summary>
	public override void LoadSettings(){
		if(loadedSettings != null){
			nameTextEntry.textValue = (string)loadedSettings["name"];
			
			SimpleJSON.JSONArray data = loadedSettings["controlData"].AsArray;
			int count = data.Count;
			
			controlData = new ControlData[count];
			
			for(int i=0;i<count;i++){
				controlData[i].name = (string)data[i]["name"];
				controlData[i].index = data[i]["index"].AsInt;
				controlData[i].value = data[i]["value"].AsInt;
				controlData[i].type = 0;
			}
		}
	}
	
	/// <summary>
	/// Saves the name plus each entry's name, index and value as strings; LoadSettings reads them
	/// back with AsInt.
	/// </summary>
	protected override SimpleJSON.JSONClass GetSaveSettings(){
		SimpleJSON.JSONClass settings = new SimpleJSON.JSONClass();
		
		settings["name"] = nameTextEntry.textValue;
		
		int count = controlData.Length;
		SimpleJSON.JSONArray data = new SimpleJSON.JSONArray();
		
		for(int i=0;i<count;i++){
			SimpleJSON.JSONClass subData = new SimpleJSON.JSONClass();
			subData["name"] = controlData[i].name;
			subData["index"] = controlData[i].index.ToString();
			subData["value"] = controlData[i].value.ToString();
			
			data[i] = subData;
		}
		
		settings["controlData"] = data;
		
		return settings;
	}
}

/// <summary>
/// Push button that sends 1023 while held down and 0 once it is let go.
/// </summary>
public class UserControlButton : UserControlComponent
{
	public Transform icon;
	protected Dropdown dropdown;
	
	public override void SetupForMap (ControlMap map)
	{
		if(_setup){
			transform.GetComponent<tk2dUIItem>().OnDownUIItem += HandleDown;
			transform.GetComponent<tk2dUIItem>().OnReleaseUIItem += HandleUp;
		
			_enabled = true;
		}

		base.SetupForMap (map);
	}

	protected override void CustomizeSettings ()
	{
		OptionData[] data = new OptionData[5];
		data[0].label = "Blank";
		data[0].value = ButtonOptions.Blank;
		data[1].label = "Up";
		data[1].value = ButtonOptions.Up;
		data[2].label = "Down";
		data[2].value = ButtonOptions.Down;
		data[3].label = "Left";
		data[3].value = ButtonOptions.Left;
		data[4].label = "Right";
		data[4].value = ButtonOptions.Right;
		
		dropdown = settingsPopup.AddDropdown(data, 460);
		dropdown.transform.localPosition = new Vector2(0,-100);
		dropdown.OnChangeCallback += HandleDropdownChange;
		
		// Sets the icon from the default option before base.CustomizeSettings loads the saved
		// choice.
		SetButtonType((ButtonOptions)(int)dropdown.selectedData.value);
		
		base.CustomizeSettings ();
	}
	
	public override void LoadSettings(){
		if(loadedSettings != null){
			// The option is saved as a string of the value, so it is looked up the same way here.
			dropdown.SelectItemWithValue((string)loadedSettings["option"]);
		}
		
		base.LoadSettings();
	}
	
	private void HandleDropdownChange(Dropdown changedDropdown){
		UpdateValue();
		
		SetButtonType((ButtonOptions)(int)dropdown.selectedData.value);
	}
	
	private void SetButtonType(ButtonOptions option){
		// Blank hides the arrow; the other options turn one arrow image to point each way.
		icon.gameObject.SetActive(option != ButtonOptions.Blank);
		switch(option){
		case ButtonOptions.Up:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,0));
			break;
		case ButtonOptions.Down:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,180));
			break;
		case ButtonOptions.Left:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,90));
			break;
		case ButtonOptions.Right:
			icon.localRotation = Quaternion.Euler(new Vector3(0,0,270));
			break;
		}
	}
	
	protected override void UpdateValue(){
		// The button sends only one value, so controlData[0] carries the control's name.
		controlData[0].name = nameTextEntry.textValue;
		
		base.UpdateValue();
	}
	
	private void HandleDown(tk2dUIItem clickedItem){
		// Presses in edit mode do not change the value or play the scale effect.
		if(_mode == ControlsMode.Interactive){
			HOTween.To(transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localScale", new Vector3(1.1f,1.1f,1)));
			controlData[0].value = 1023;
		}
	}
	
	private void HandleUp(tk2dUIItem clickedItem){
		if(_mode == ControlsMode.Interactive){
			HOTween.To(transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localScale", new Vector3(1.0f,1.0f,1)));
			controlData[0].value = 0;
		}
	}
	
	protected override SimpleJSON.JSONClass GetSaveSettings(){
		SimpleJSON.JSONClass settings = new SimpleJSON.JSONClass();
		
		settings["name"] = nameTextEntry.textValue;
		settings["option"] = dropdown.selectedData.value.ToString();
		
		int count = controlData.Length;
		SimpleJSON.JSONArray data = new SimpleJSON.JSONArray();
		
		for(int i=0;i<count;i++){
			SimpleJSON.JSONClass subData = new SimpleJSON.JSONClass();
			subData["name"] = controlData[i].name;
			subData["index"] = controlData[i].index.ToString();
			subData["value"] = controlData[i].value.ToString();
			
			data[i] = subData;
		}
		
		settings["controlData"] = data;
		
		return settings;
	}
}

/// <summary>
/// Slider or pad whose knob moves along the axes turned on by horizontal and vertical and sends 0
/// to 1023 for each.
/// </summary>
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
		if(_setup){
			manager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;
			amount = transform.FindChild("Amount").GetComponent<tk2dTextMesh>();
			knob = transform.FindChild("Knob").GetComponent<tk2dUIItem>();
			knob.OnDownUIItem += HandleDown;
			knob.OnReleaseUIItem += HandleUp;
			
			// The knob may move 180 units each way from the centre.
			extentsX = 180;
			extentsY = 180;
			
			_enabled = true;
			
			AdjustForMode();
		}

		base.SetupForMap (map);
		
		// Starts both axes near the midpoint, matching a knob at the centre.
		controlData[0].value = 512;
		controlData[1].value = 512;
	}
	
	protected override void UpdateValue(){
		// The X and Y values are named from the control name with _X and _Y added.
		controlData[0].name = nameTextEntry.textValue + "_X";
		controlData[1].name = nameTextEntry.textValue + "_Y";
		
		base.UpdateValue();
	}
	
	private void HandleDown(tk2dUIItem clickedItem){
		knobStart = knob.transform.position;
		// Keeps the pointer position at the start of the drag so Update can move the knob by how
		// far it has gone since.
		windowStart = manager.currWindowMove;
		
		knobDrag = true;
	}
	
	private void HandleUp(tk2dUIItem clickedItem){
		knobDrag = false;
	}
	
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
			Vector2 wScale = manager.currWindowMove - windowStart;
		
			// Moves the knob in world space, then the checks below keep it inside the extents in
			// local space.
			knob.transform.position = knobStart + new Vector3(wScale.x,wScale.y,0);
			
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
				// A vertical-only slider keeps its start X, so only the Y axis moves.
				knob.transform.position = new Vector3(knobStart.x,knob.transform.position.y,knob.transform.position.z);
				if(knob.transform.localPosition.y < -extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,-extentsY,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.y > extentsY){
					knob.transform.localPosition = new Vector3(knob.transform.localPosition.x,extentsY,knob.transform.localPosition.z);
				}
			}else if(horizontal){
				knob.transform.position = new Vector3(knob.transform.position.x,knobStart.y,knob.transform.position.z);
				if(knob.transform.localPosition.x < -extentsX){
					knob.transform.localPosition = new Vector3(-extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
				if(knob.transform.localPosition.x > extentsX){
					knob.transform.localPosition = new Vector3(extentsX,knob.transform.localPosition.y,knob.transform.localPosition.z);
				}
			}
			
			// Knob at -180 gives 0, at 0 gives 511, at +180 gives 1023.
			controlData[0].value = (int)((knob.transform.localPosition.x + extentsX) / (extentsX * 2) * 1023);
			controlData[1].value = (int)((knob.transform.localPosition.y + extentsY) / (extentsY * 2) * 1023);
		}
	}
	
	/// <summary>
	/// While interactive only the knob takes input; in edit mode the whole control takes it so it
	/// can be moved.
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

/// <summary>
/// Joystick that sends each axis scaled to the stick's offset from the centre, and springs back
/// when let go.
/// </summary>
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
	/// Largest distance the stick can move from the centre, in local units.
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
		// Stops any return-to-centre tween so it does not pull against the new drag.
		HOTween.Kill(stickTween);
		stickStart = stick.transform.position;
		stickDrag = true;
		
		// With touch input the drag follows the finger that pressed the stick; touchID -1 means
		// the mouse is used.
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
		
		stickTween = HOTween.To(stick.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", new Vector3(0,0,stick.transform.localPosition.z)));
	}
	
	void Update(){
		if(stickDrag && _mode == ControlsMode.Interactive){
			
			Touch thisTouch = touchWithID(touchID);
			
			Vector2 wScale;
			
			// An id of -1 or a finger that has gone leads back to the mouse path.
			if(Input.touches.Length>0 && thisTouch.fingerId>=0){
				wScale = manager.WindowCamera.camera.ScreenToWorldPoint(thisTouch.position) - (Vector3)windowStart;
			}else{
				wScale = manager.currWindowMove - windowStart;
			}
			
			stick.transform.position = stickStart + new Vector3(wScale.x,wScale.y,0);
			
			Vector2 normal = (Vector2)stick.transform.localPosition - new Vector2(0,0);
			normal.Normalize();
			
			float dist = Vector2.Distance(stick.transform.localPosition, new Vector2(0,0));
			
			// Keeps the stick on a circle of radius edgeDistance, so a diagonal can't reach the
			// corners.
			if(dist > edgeDistance){
				Vector2 final = normal * edgeDistance;
				stick.transform.localPosition = new Vector3(final.x,final.y,stick.transform.localPosition.z);
			}
		}
		
		if(_mode == ControlsMode.Interactive){
			if(stickDrag || HOTween.IsTweening(stick.transform)){
				// Each axis runs from -1023 to 1023; a stick 27.5 to the right sends X 511, and
				// values keep coming while it springs back.
				controlData[0].value = (int)((stick.transform.localPosition.x / edgeDistance) * 1023);
				controlData[1].value = (int)((stick.transform.localPosition.y / edgeDistance) * 1023);
			}else{
				// At rest both axes send 0, the centre of this range.
				controlData[0].value = 0;
				controlData[1].value = 0;
			}
		}
		
		if(amount != null){
			amount.text = "X: " + controlData[0].value + ", Y: " + controlData[1].value;
		}
	}
	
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
