/*
 * Base behaviour for a widget placed on a control map: it owns one ControlData slot per control,
 * claims sensor indices from its ControlMap, builds a settings popup once, greys its sprites while
 * selected, and reports value changes to the map. The map drives it: it sets mode, then calls
 * SetupForMap, which builds the popup and claims indices only once, and later calls
 * RefreshSettings. Subclasses plug in through CustomizeSettings, LoadSettings, UpdateValue and
 * GetSaveSettings, and call SetValue so that UpdateValue raises OnChange only when the value
 * string actually differs.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ControlComponent : MonoBehaviour {

	/// <summary>
	/// Fixed greys that Highlight paints onto named child sprites; the alpha variant is for
	/// backgrounds and fills that should stay see-through.
	/// </summary>
	public static Color GreyAlpha = new Color(0.5f, 0.5f, 0.5f, 0.25f);
	public static Color GreyLight = new Color(0.8f, 0.8f, 0.8f);
	public static Color GreyMedium = new Color(0.6f, 0.6f, 0.6f);
	public static Color GreyDark = new Color(0.4f, 0.4f, 0.4f);

	public ControlComponent menuPrefab;
	public ControlComponent mapPrefab;

	public ColorSet settingsColorSet;
	[HideInInspector]
	public Transform settingsHolder;
	[HideInInspector]
	public JSONNode loadedSettings;
	protected SettingsPopup settingsPopup;

	/// <summary>
	/// Set by SetValue and consumed by UpdateValue, so OnChange fires once per actual change rather
	/// than on every update.
	/// </summary>
	private bool valueChanged;
	private string previousValue;

	protected bool _selected = false;
	protected bool _enabled = false;

	protected TitleUIManager titleManager;

	public delegate void ChangeCallback(ControlComponent controlComponent);

	public ChangeCallback OnChange {get; set;}

	public string overrideType = string.Empty;

	public string settingsTitle = "Settings Title";
	public string settingsDescription = "Settings Description";
	public string settingsDescriptionDisabled = "Settings Description Disabled";

	public int numControls;
	public ControlData[] controlData;

	public ControlsMode mode
	{
		set
		{
			_mode = value;
			AdjustForMode();
		}
		get
		{
			return _mode;
		}
	}

	private void Awake()
	{
		titleManager = FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;

		settingsHolder = transform.Find("SettingsHolder");
	}

	/// <summary>
	/// Guards the one-time part of SetupForMap; subclasses check it before calling the base so
	/// their own first-time work runs before it is cleared.
	/// </summary>
	protected bool _setup = true;

	protected ControlMap controlMap;
	private bool _highlighted;

	/// <summary>
	/// Safe to call more than once: the slot array is rebuilt only on the first call, so later
	/// calls keep the indices already claimed. Each slot starts with index -1, which ClaimIndices
	/// reads as needing a fresh index from the map.
	/// </summary>
	public virtual void SetupForMap(ControlMap map)
	{
		if(_setup)
		{
			_setup = false;

			controlMap = map;

			controlData = new ControlData[numControls];
			for (int i = 0, l = controlData.Length; i < l; i++)
			{
				controlData[i].index = -1;
				controlData[i].type = ControlTypes.NONE;
			}
		}

		SetupSettingsPopup();

		UpdateValue();
	}

	/// <summary>
	/// Pushes the popup holder to local z -(offset+1); with 3 components that is -4, past the -2 of
	/// the topmost component's own z, so every popup clears every widget.
	/// </summary>
	public void OffsetSettingsHolder(int offset)
	{
		if(settingsHolder != null)
		{
			settingsHolder.transform.localPosition = new Vector3(settingsHolder.transform.localPosition.x, settingsHolder.transform.localPosition.y, -(offset + 1));
		}
	}

	/// <summary>
	/// Builds the popup only when none exists, so the work below, including ClaimIndices, happens
	/// once per component. Needs titleManager from Awake and a child named SettingsHolder; the
	/// holder's x picks the side the popup arrow points to.
	/// </summary>
	private void SetupSettingsPopup()
	{
		if(settingsPopup == null)
		{
			settingsPopup = Instantiate(titleManager.SettingsPopupPrefab) as SettingsPopup;
			settingsPopup.transform.parent = settingsHolder;
			settingsPopup.transform.localPosition = Vector2.zero;
			settingsPopup.gameObject.SetActive(false);
			
			string arrowSide = settingsHolder.localPosition.x > 0f ? "right" : "left";

			settingsPopup.Setup(settingsTitle, settingsDescription, settingsColorSet, controlMap.transform, arrowSide);


			// Subclasses add their fields here, after Setup has created the popup and before the
			// close handler and sorting layer are applied, so added fields are layered too.
			CustomizeSettings();

			settingsPopup.closeButton.OnClick += HandleSettingsCloseButton;

			Layering.SetSortingLayerRecursive(settingsHolder.gameObject, 1, true);

			ClaimIndices();
		}
	}

	protected virtual void CustomizeSettings()
	{

	}

	public virtual void LoadSettings()
	{

	}

	public virtual void RefreshSettings()
	{
		LoadSettings();

		// Cleared after the first refresh, so later refreshes keep what the user changed or sent
		// instead of reapplying the loaded settings.
		loadedSettings = null;

		UpdateValue();
	}

	/// <summary>
	/// Raises OnChange only if SetValue saw a new value since the last call, then clears the flag;
	/// calling it twice in a row raises at most once.
	/// </summary>
	protected virtual void UpdateValue()
	{
		if(valueChanged)
		{
			if(OnChange != null)
			{
				OnChange(this);
			}

			valueChanged = false;
		}
	}

	/// <summary>
	/// Interactive makes the collider a trigger and Edit makes it solid; any other mode value
	/// leaves the collider as it is.
	/// </summary>
	protected virtual void AdjustForMode()
	{
		switch(_mode)
		{
		case ControlsMode.Interactive:
			InteractiveMode();
			break;

		case ControlsMode.Edit:
			EditMode();
			break;
		}
	}

	private void InteractiveMode()
	{
		collider.isTrigger = true;
	}

	private void EditMode()
	{
		collider.isTrigger = false;
	}

	protected ControlsMode _mode;

	/// <summary>
	/// The first call always counts as a change because previousValue starts null; afterwards, for
	/// example, SetValue("3") twice marks only the first.
	/// </summary>
	protected void SetValue(string value, bool truncate = true)
	{
		if(value != previousValue)
		{
			valueChanged = true;
			previousValue = value;
		}
	}

	/// <summary>
	/// Closing goes through the title manager's deselect, so the manager's selection and this
	/// component's Deselect stay in step instead of the popup simply hiding.
	/// </summary>
	private void HandleSettingsCloseButton()
	{
		titleManager.DeselectComponent();
	}

	/// <summary>
	/// Guarded by _highlighted so a second call cannot record the grey as the original colour. The
	/// dictionary is renewed on each highlight, so keys from the last pass cannot collide with Add.
	/// Only children with these exact names and paths are greyed; others keep their colours.
	/// </summary>
	public virtual void Highlight()
	{
		if(!_highlighted)
		{
			oldColors = new Dictionary<GameObject, Color>();

			if(transform)
			{
				CaptureColor(transform, GreyLight);
			}
			if(transform.FindChild("Icon"))
			{
				CaptureColor(transform.FindChild("Icon"), GreyDark);
			}
			if(transform.FindChild("WarningIcon"))
			{
				CaptureColor(transform.FindChild("WarningIcon"), GreyLight);
			}


			if(transform.FindChild("Dial"))
			{
				if(transform.FindChild("Dial").FindChild("Mask"))
				{
					CaptureColor(transform.FindChild("Dial").FindChild("Mask"), GreyLight);
				}
				if(transform.FindChild("Dial").FindChild("BG"))
				{
					CaptureColor(transform.FindChild("Dial").FindChild("BG"), GreyDark);
				}
				if(transform.FindChild("Dial").FindChild("Fill"))
				{
					CaptureColor(transform.FindChild("Dial").FindChild("Fill"), GreyLight);
				}
			}

			if(transform.FindChild("Mask"))
			{
				CaptureColor(transform.FindChild("Mask"), GreyMedium);
			}
			if(transform.FindChild("Fill"))
			{
				CaptureColor(transform.FindChild("Fill"), GreyLight);
			}
			if(transform.FindChild("BG"))
			{
				CaptureColor(transform.FindChild("BG"), GreyDark);
				if(transform.FindChild("BG").FindChild("Circle"))
				{
					CaptureColor(transform.FindChild("BG").FindChild("Circle"), GreyLight);
				}
			}

			if(transform.FindChild("Off"))
			{
				CaptureColor(transform.FindChild("Off"), GreyDark);
			}
			if(transform.FindChild("On"))
			{
				CaptureColor(transform.FindChild("On"), GreyDark);
			}


			if(transform.FindChild("Inside"))
			{
				CaptureColor(transform.FindChild("Inside"), GreyAlpha);
			}

			if(transform.FindChild("Stick"))
			{
				CaptureColor(transform.FindChild("Stick"), GreyDark);
				if(transform.FindChild("Stick").FindChild("Border"))
				{
					CaptureColor(transform.FindChild("Stick").FindChild("Border"), GreyMedium);
				}
			}

			if(transform.FindChild("Knob"))
			{
				CaptureColor(transform.FindChild("Knob"), GreyDark);
				if(transform.FindChild("Knob").FindChild("Border"))
				{
					CaptureColor(transform.FindChild("Knob").FindChild("Border"), GreyMedium);
				}
				if(transform.FindChild("Knob").FindChild("Box"))
				{
					CaptureColor(transform.FindChild("Knob").FindChild("Box"), GreyMedium);
					if(transform.FindChild("Knob").FindChild("Box").FindChild("Arrow"))
					{
						CaptureColor(transform.FindChild("Knob").FindChild("Box").FindChild("Arrow"), GreyMedium);
					}
				}
			}

			if(transform.FindChild("Base") && transform.FindChild("Base").FindChild("Fill"))
			{
				CaptureColor(transform.FindChild("Base").FindChild("Fill"), GreyMedium);
			}


			if(transform.FindChild("BGFill"))
			{
				CaptureColor(transform.FindChild("BGFill"), GreyAlpha);
			}


			if(transform.FindChild("Toggle"))
			{
				if(transform.FindChild("Toggle").FindChild("On"))
				{
					CaptureColor(transform.FindChild("Toggle").FindChild("On"), GreyAlpha);
				}
				if(transform.FindChild("Toggle").FindChild("Off"))
				{
					CaptureColor(transform.FindChild("Toggle").FindChild("Off"), GreyAlpha);
				}
			}

			_highlighted = true;
		}
	}

	/// <summary>
	/// Checks the three sprite types in order and handles only the first one found; a transform
	/// with none of them is neither recorded nor tinted.
	/// </summary>
	private void CaptureColor(Transform t, Color greyAmount)
	{
		if(t.GetComponent<tk2dSprite>())
		{
			tk2dSprite sprite = t.GetComponent<tk2dSprite>();
			oldColors.Add(sprite.gameObject, sprite.color);
			sprite.color = greyAmount;
		}
		else if(t.GetComponent<tk2dSlicedSprite>())
		{
			tk2dSlicedSprite sprite = t.GetComponent<tk2dSlicedSprite>();
			oldColors.Add(sprite.gameObject, sprite.color);
			sprite.color = greyAmount;
		}
		else if(t.GetComponent<tk2dClippedSprite>())
		{
			tk2dClippedSprite sprite = t.GetComponent<tk2dClippedSprite>();
			oldColors.Add(sprite.gameObject, sprite.color);
			sprite.color = greyAmount;
		}
	}

	private Dictionary<GameObject, Color> oldColors = new Dictionary<GameObject, Color>();

	/// <summary>
	/// Puts each recorded colour back onto whichever of the three sprite types the object carries,
	/// then allows the next Highlight to capture again.
	/// </summary>
	public virtual void UnHighlight()
	{
		if(_highlighted)
		{
			if(oldColors != null)
			{
				foreach(KeyValuePair<GameObject, Color> kvp in oldColors)
				{
					if(kvp.Key.GetComponent<tk2dSprite>())
					{
						kvp.Key.GetComponent<tk2dSprite>().color = kvp.Value;
					}
					if(kvp.Key.GetComponent<tk2dSlicedSprite>())
					{
						kvp.Key.GetComponent<tk2dSlicedSprite>().color = kvp.Value;
					}
					if(kvp.Key.GetComponent<tk2dClippedSprite>())
					{
						kvp.Key.GetComponent<tk2dClippedSprite>().color = kvp.Value;
					}
				}
			}

			_highlighted = false;
		}
	}

	/// <summary>
	/// RefreshSettings runs after Show, so saved settings are applied, and any change reported,
	/// while the popup is visible.
	/// </summary>
	public void Select()
	{
		_selected = true;

		Highlight();

		if(settingsPopup != null)
		{
			settingsPopup.Show();
			RefreshSettings();
		}
	}

	public void Deselect()
	{
		_selected = false;

		UnHighlight();

		if(settingsPopup != null)
		{
			settingsPopup.Hide();
		}
	}

	/// <summary>
	/// A slot holding an index of 0 or more re-registers it with the map, as after a load; a slot
	/// holding -1 takes the lowest free index. For example, two -1 slots on a map already holding
	/// {1,3} get 2 and then 4.
	/// </summary>
	public virtual void ClaimIndices()
	{
		for (int i = 0, l = controlData.Length; i < l; i++)
		{
			if(controlData[i].index >= 0)
			{
				controlMap.ClaimSensorIndex(controlData[i].index);
			}
			else
			{
				controlData[i].index = controlMap.ClaimNextAvailableSensorIndex();
			}
		}
	}

	public virtual void ReleaseIndices()
	{
		foreach(ControlData data in controlData)
		{
			controlMap.ReleaseSensorIndex(data.index);
		}
	}

	/// <summary>
	/// One option per slot, labelled with the slot's name and valued with its sensor index.
	/// </summary>
	public virtual OptionData[] GetOptions()
	{
		List<OptionData> options = new List<OptionData>();

		foreach(ControlData data in controlData)
		{
			OptionData option = new OptionData();
			option.label = data.name;
			option.value = data.index;

			options.Add(option);
		}

		return options.ToArray();
	}

	public virtual ControlData[] GetData()
	{
		return controlData;
	}

	public virtual void GenerateInit() {}

	/// <summary>
	/// The type string is what ControlMap.Load looks up among prefab names, so overrideType or the
	/// class name has to match a prefab name for the widget to reload. The settings key is written
	/// only when a subclass returns something from GetSaveSettings.
	/// </summary>
	public virtual JSONClass GetSaveData(bool includePosition = false)
	{
		JSONClass save = new JSONClass();

		save["type"] = overrideType.Length > 0 ? overrideType : GetType().ToString();

		if(includePosition)
		{
			save["x"].AsFloat = transform.localPosition.x;
			save["y"].AsFloat = transform.localPosition.y;
		}

		JSONClass settings = GetSaveSettings();

		if(settings != null)
		{
			save["settings"] = settings;
		}

		return save;
	}

	protected virtual JSONClass GetSaveSettings()
	{
		return null;
	}
}
