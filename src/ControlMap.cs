/*
 * Holds the widgets placed on one map: it loads them from JSON one per frame, keeps them in
 * stacking order and in lists by kind, hands out sensor indices, and serializes the map back to
 * JSON. Component OnChange events only set a flag; Update handles it once per frame by refreshing
 * every component's settings and then raising the map's OnChange. Update also follows the brain's
 * running state to switch every widget between Edit and Interactive mode, and reports loading
 * progress until every saved component has been added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SimpleJSON;

public class ControlMap : MonoBehaviour  {

	private ControlComponent selectedComponent;

	public ControlComponent[] controlComponentPrefabs;
	/// <summary>
	/// Keyed by prefab name; Awake adds each prefab by name, so two prefabs with the same name make
	/// Dictionary.Add throw.
	/// </summary>
	public Dictionary<string, ControlComponent> controlComponentPrefabsByName;

	[HideInInspector]
	public List<ControlComponent> componentList;
	[HideInInspector]
	public List<ControlComponent> userControlComponents;
	[HideInInspector]
	public List<ControlComponent> physicalSensorComponents;
	[HideInInspector]
	public List<ControlComponent> virtualSensorComponents;

	private string generatedCode;

	public ChangeCallback OnChange { get; set; }

	public delegate void ChangeCallback();

	public OnLoadingCompleteCallback OnLoadingComplete { get; set; }

	public delegate void OnLoadingCompleteCallback(object target);

	public OnLoadingProgressCallback OnLoadingProgress { get; set; }

	public delegate void OnLoadingProgressCallback(object target);

	/// <summary>
	/// Set by any component's OnChange and cleared by ReportChange, so many changes in one frame
	/// give one map-level report.
	/// </summary>
	private bool shouldReportChange;

	[HideInInspector]
	public bool isLoading;

	[HideInInspector]
	public float percentLoaded;
	[HideInInspector]
	public int totalComponents;

	[HideInInspector]
	public List<int> controlIndices;

	public ControlsMode mode
	{
		get
		{
			return _mode;
		}
		set
		{
			_mode = value;
			AdjustMode();
		}
	}

	private void Awake()
	{
		controlComponentPrefabsByName = new Dictionary<string, ControlComponent>();

		foreach(ControlComponent controlComponentPrefab in controlComponentPrefabs)
		{
			controlComponentPrefabsByName.Add(controlComponentPrefab.name, controlComponentPrefab);
		}

		Reset();
	}

	/// <summary>
	/// Detaches, releases indices for and destroys every child component, then starts with empty
	/// lists and no claimed indices.
	/// </summary>
	private void Reset()
	{
		ControlComponent[] controlComponents = transform.GetComponentsInChildren<ControlComponent>();

		foreach(ControlComponent controlComponent in controlComponents)
		{
			controlComponent.OnChange -= HandleComponentChange;
			controlComponent.ReleaseIndices();
			Destroy(controlComponent.gameObject);
		}

		totalComponents = 0;

		componentList = new List<ControlComponent>();
		userControlComponents = new List<ControlComponent>();
		physicalSensorComponents = new List<ControlComponent>();
		virtualSensorComponents = new List<ControlComponent>();
		controlIndices = new List<int>();
	}

	private JSONNode loadedMapNode;

	/// <summary>
	/// The map's scale is forced to 1 while components load and is replaced by the saved scale only
	/// when Update sees loading finish. A null node just leaves the map empty.
	/// </summary>
	public void Load(JSONNode mapNode)
	{
		// A load still running would go on adding the previous map's widgets.
		StopAllCoroutines();
		Reset();

		loadedMapNode = mapNode;

		if(mapNode != null)
		{
			isLoading = true;

			Vector3 position = transform.localPosition;
			position.x = mapNode["x"].AsFloat;
			position.y = mapNode["y"].AsFloat;
			transform.localPosition = position;
			transform.localScale = Vector3.one;

			JSONArray componentsArray = mapNode["components"].AsArray;

			totalComponents = componentsArray.Count;

			StartCoroutine(LoadComponents(componentsArray));
		}
	}

	private void Update()
	{
		#region set the mode based upon whether the code is running or not
		// mode is assigned only when it differs, because the setter deselects the current widget
		// and pushes the mode to every component.
		if(BrainManager.Instance.programIsRunning)
		{
			if(mode != ControlsMode.Interactive)
			{
				mode = ControlsMode.Interactive;
			}
		}
		else if(mode != ControlsMode.Edit)
		{
			mode = ControlsMode.Edit;
		}

		#endregion

		if(shouldReportChange)
		{
			RefreshComponentSettings();

			ReportChange();
		}

		if(isLoading)
		{
			// Example: 5 saved entries with one unknown type lower totalComponents to 4, so the
			// ratio reaches 1 after the fourth add. With nothing to load it is 0/0, which is why
			// completion also tests totalComponents == 0.
			percentLoaded = (float)componentList.Count / (float)totalComponents;

			if(OnLoadingProgress != null)
			{
				OnLoadingProgress(this);
			}

			if(percentLoaded == 1 || totalComponents == 0)
			{
				transform.localScale = Vector3.one * loadedMapNode["scale"].AsFloat;

				isLoading = false;

				if(OnLoadingComplete != null)
				{
					OnLoadingComplete(this);
				}
			}
		}
	}

	/// <summary>
	/// Adds one component per frame so a large map does not stall a single frame; Update reads the
	/// progress between steps.
	/// </summary>
	private IEnumerator LoadComponents(JSONArray componentsArray)
	{
		foreach(JSONNode componentNode in componentsArray)
		{
			LoadComponentFromNode(componentNode);
			yield return null;
		}
	}

	private void LoadComponentFromNode(JSONNode componentNode)
	{
		string type = componentNode["type"];
		
		Debug.Log("try: " + type);
		
		// A saved type with no prefab of that name is skipped and taken off the total.
		if(!controlComponentPrefabsByName.ContainsKey(type))
		{
			totalComponents--;
			return;
		}

		ControlComponent controlComponent = Instantiate(controlComponentPrefabsByName[type]) as ControlComponent;
		
		controlComponent.name = type;
		
		// Set before AddControlComponent so that the RefreshComponentSettings it triggers applies
		// these settings.
		controlComponent.loadedSettings = componentNode["settings"];
		
		AddControlComponent(controlComponent);
		
		if(componentNode["x"] != null && componentNode["y"] != null)
		{
			controlComponent.transform.localPosition = new Vector2(componentNode["x"].AsFloat, componentNode["y"].AsFloat);
		}
	}

	private void OnDrawGizmos()
	{
		Bounds b = DetermineBounds();

		Gizmos.color = Color.yellow;

		Gizmos.DrawWireCube(b.center, b.size);
	}

	/// <summary>
	/// Starts from the first renderer's bounds rather than the default empty Bounds, which would
	/// drag the box toward the origin; with no renderers it returns that empty Bounds.
	/// </summary>
	private Bounds DetermineBounds()
	{
		bool initiated = false;
		Bounds bounds = new Bounds();

		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

		foreach(Renderer renderer in renderers)
		{
			if(!initiated)
			{
				bounds = renderer.bounds;
				initiated = true;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		return bounds;
	}

	/// <summary>
	/// Bounds are measured at scale 1 so the offset does not depend on the current zoom. If the
	/// bounds centre sits at (30,-10) while the map is at the origin, the map tweens to (-30,10)
	/// and back to scale 1; the Vector2 step drops z, so the target z is 0.
	/// </summary>
	public void CenterInWindow()
	{
		Vector3 previousScale = transform.localScale;
		transform.localScale = Vector3.one;

		Bounds bnds = DetermineBounds();

		Vector2 adjustment = transform.position - bnds.center;

		transform.localScale = previousScale;

		HOTween.To(transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("position", (Vector3)adjustment).Prop("localScale", Vector3.one));
	}

	private ControlsMode _mode;

	private void HandleComponentChange(ControlComponent controlComponent)
	{
		shouldReportChange = true;
	}

	private void ReportChange()
	{
		if(OnChange != null)
		{
			OnChange();
		}

		shouldReportChange = false;
	}

	/// <summary>
	/// Order matters: the mode is pushed before SetupForMap so the collider is right from the
	/// start, and settings are refreshed after setup so the popup exists when saved values are
	/// applied. Adding a component already listed only moves it to the top; its change handler is
	/// not attached twice.
	/// </summary>
	public void AddControlComponent(ControlComponent controlComponent)
	{
		controlComponent.gameObject.SetActive(true);
		controlComponent.gameObject.transform.parent = transform;

		Layering.SetLayerRecursive(controlComponent.gameObject, 11, true);

		if(!componentList.Contains(controlComponent))
		{
			componentList.Add(controlComponent);

			controlComponent.OnChange += HandleComponentChange;
		}

		PlaceOnTop(controlComponent);

		if(controlComponent is UserControlComponent && !userControlComponents.Contains(controlComponent))
		{
			userControlComponents.Add(controlComponent);
		}

		if(controlComponent is PhysicalSensorComponent && !physicalSensorComponents.Contains(controlComponent))
		{
			physicalSensorComponents.Add(controlComponent);
		}

		if(controlComponent is VirtualSensorComponent && !virtualSensorComponents.Contains(controlComponent))
		{
			virtualSensorComponents.Add(controlComponent);
		}
		
		controlComponent.mode = _mode;
		controlComponent.SetupForMap(this);
		
		RefreshComponentSettings();
		
		ReportChange();
	}


	public void RemoveControlComponent(ControlComponent controlComponent)
	{
		RemoveAndDestroy(controlComponent);

		RefreshComponentSettings();
		
		AdjustDisplayList();
		
		ReportChange();
	}

	/// <summary>
	/// Each component frees its sensor indices on the way out, so they can be handed to later
	/// widgets.
	/// </summary>
	private void RemoveAndDestroy(ControlComponent controlComponent)
	{
		if(controlComponent != null)
		{
			if(componentList.Contains(controlComponent))
			{
				componentList.Remove(controlComponent);
			}

			if(userControlComponents.Contains(controlComponent))
			{
				userControlComponents.Remove(controlComponent);
			}

			if(physicalSensorComponents.Contains(controlComponent))
			{
				physicalSensorComponents.Remove(controlComponent);
			}

			if(virtualSensorComponents.Contains(controlComponent))
			{
				virtualSensorComponents.Remove(controlComponent);
			}

			controlComponent.ReleaseIndices();

			Destroy(controlComponent.gameObject);
		}
	}

	/// <summary>
	/// The end of componentList is the top of the stack; the list is also the save order, so a
	/// reload rebuilds the same stacking.
	/// </summary>
	public void PlaceOnTop(ControlComponent controlComponent)
	{
		if(componentList.Contains(controlComponent))
		{
			componentList.Remove(controlComponent);
		}

		componentList.Add(controlComponent);

		AdjustDisplayList();
	}

	/// <summary>
	/// Position in the list becomes depth: entry i gets z -i, so later entries get more negative z,
	/// and every popup holder is offset past all of them.
	/// </summary>
	private void AdjustDisplayList()
	{
		int numComponents = componentList.Count;

		for(int i=0; i<numComponents; i++)
		{
			ControlComponent controlComponent = componentList[i];

			Vector3 localPosition = controlComponent.transform.localPosition;
			localPosition = new Vector3(localPosition.x, localPosition.y, -i);
			controlComponent.transform.localPosition = localPosition;

			controlComponent.OffsetSettingsHolder(numComponents);
		}
	}

	public void RefreshComponentSettings()
	{
		foreach(ControlComponent controlComponent in componentList)
		{
			controlComponent.RefreshSettings();
		}
	}

	/// <summary>
	/// Passing null just clears the selection. Any running pan tween is killed first so it does not
	/// fight the new one.
	/// </summary>
	public void SelectComponent(ControlComponent controlComponent)
	{
		if (selectedComponent != null)
		{
			selectedComponent.Deselect();
		}

		CancelPan();

		selectedComponent = controlComponent;

		if(selectedComponent)
		{
			selectedComponent.Select();
			PanToComponent(selectedComponent);
		}
	}

	/// <summary>
	/// Offset is the popup holder's position in map space, scaled by the zoom. Example: holder at
	/// map (100,50), scale 2, holder right of its widget: target = (-200,-100) + (-200, 400) =
	/// (-400, 300).
	/// </summary>
	public void PanToComponent(ControlComponent controlComponent)
	{
		Vector3 offset = transform.InverseTransformPoint(controlComponent.settingsHolder.position);
		offset.z = 0;

		float sideOffset = controlComponent.settingsHolder.localPosition.x > 0 ? -200 : 200;

		Vector3 adjustment = -offset * transform.localScale.x;
		adjustment.x += sideOffset;
		adjustment.y += 400;

		HOTween.To(transform, 0.5f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", adjustment));
	}

	public void CancelPan()
	{
		HOTween.Kill(transform);
	}

	public void PreviewDelete(ControlComponent controlComponent)
	{
		controlComponent.gameObject.SetActive(false);
	}

	public void PreviewPlacement(ControlComponent controlComponent)
	{
		controlComponent.gameObject.SetActive(true);
	}

	public void SnapPlacement(ControlComponent controlComponent)
	{
		PlaceOnTop(controlComponent);

		ReportChange();
	}

	/// <summary>
	/// Leaving a mode drops any selection before every component is switched.
	/// </summary>
	private void AdjustMode()
	{
		SelectComponent(null);

		foreach(ControlComponent controlComponent in componentList)
		{
			controlComponent.mode = _mode;
		}
	}

	/// <summary>
	/// Searches upward from 1, so 0 is never handed out here; with {1,2,4} claimed it returns 3.
	/// </summary>
	public int ClaimNextAvailableSensorIndex()
	{
		int i = 1;

		while(controlIndices.Contains(i))
		{
			i++;
		}

		ClaimSensorIndex(i);

		return i;
	}

	public void ClaimSensorIndex(int index)
	{
		if(!controlIndices.Contains(index))
		{
			controlIndices.Add(index);
		}
	}

	public void ReleaseSensorIndex(int index)
	{
		controlIndices.Remove(index);
	}

	/// <summary>
	/// Counts only virtual sensor and user control widgets; with 2 and 3 of them the text is "int
	/// cortexControlValues[5]".
	/// </summary>
	public string GenerateCode()
	{
		int numCortexControls = virtualSensorComponents.Count + userControlComponents.Count;

		generatedCode = "int cortexControlValues[" + numCortexControls + "]";

		return generatedCode;
	}

	public OptionData[] GetControlOptions()
	{
		List<OptionData> options = new List<OptionData>();

		foreach(ControlComponent controlComponent in componentList)
		{
			OptionData[] componentOptions = controlComponent.GetOptions();

			foreach(OptionData option in componentOptions)
			{
				options.Add(option);
			}
		}

		OptionData[] result = options.ToArray();

		// Sorted by OptionDataSorter, not by stacking order.
		System.Array.Sort(result, new OptionDataSorter());

		return result;
	}

	public ControlData[] GetControlData()
	{
		List<ControlData> data = new List<ControlData>();

		foreach(ControlComponent controlComponent in componentList)
		{
			ControlData[] componentData = controlComponent.GetData();

			foreach(ControlData d in componentData)
			{
				data.Add(d);
			}
		}

		return data.ToArray();
	}

	/// <summary>
	/// Components are written with their positions in stacking order, bottom first, which Load
	/// re-adds in the same order.
	/// </summary>
	public JSONClass GetSaveData()
	{
		JSONClass map = new JSONClass();

		map["x"].AsFloat = transform.localPosition.x;
		map["y"].AsFloat = transform.localPosition.y;
		map["scale"].AsFloat = transform.localScale.x;

		int numComponents = componentList.Count;

		JSONArray componentsArray = new JSONArray();

		for(int i=0; i<numComponents; i++)
		{
			componentsArray[i] = componentList[i].GetSaveData(true);
		}

		map.Add("components", componentsArray);

		return map;
	}
}
