/*
 * Holds the editable canvas of code blocks. It creates blocks from prefabs looked up by name,
 * tracks them in lists, and sets the depth of the blocks not attached to another. It snaps dragged
 * blocks to nearby connections and saves and loads the layout as JSON. Loading first counts the
 * saved blocks, then builds them in coroutines spread over frames, while Update turns the built
 * count into progress and fires the completion callback. A block's own change only sets a flag
 * that Update turns into one OnChange call per frame, but adding, removing and snapping report at
 * once, and PreviewPlacement keeps the chosen pair in previewPair for SnapPlacement to apply and
 * clear.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Holoville.HOTween;
using SimpleJSON;
using Ionic.Zlib;
using System;

public class ComponentMap : MonoBehaviour {
	/// <summary>
	/// Keyed by prefab name in Awake. Two prefabs with the same name make Dictionary.Add throw.
	/// </summary>
	public CodeComponent[] codeComponentPrefabs;
	
	/// <summary>
	/// Every block on this map, in the order added. The snapping search, settings refresh and load
	/// progress count all use it.
	/// </summary>
	private List<CodeComponent> componentList;
	/// <summary>
	/// Blocks not attached as a child, in stacking order, the last being the front-most one. Save
	/// data is built from this list.
	/// </summary>
	private List<CodeComponent> rootDisplayList;
	/// <summary>
	/// Set by PreviewPlacement to the pair being shown, read by SnapPlacement and PreviewDelete,
	/// and cleared once a snap is done.
	/// </summary>
	private ConnectionPair previewPair;
	private CodeComponent selectedComponent;
	/// <summary>
	/// Largest offset, in world-position units, at which FindClosestConnection still accepts a
	/// pair.
	/// </summary>
	private int minimumSnapDistance = 60;
	public Dictionary<string, CodeComponent> codeComponentPrefabsByName;

	[HideInInspector]
	public CodeComponent mainProcedure;
	/// <summary>
	/// Set only while loading, when a saved block has the type "CodeMain". Reset clears it.
	/// </summary>
	[HideInInspector]
	public List<CodeComponent> procedureComponents;
	[HideInInspector]
	public List<CodeComponent> variableComponents;

	private string generatedCode;
	/// <summary>
	/// Set by any block's OnChange and consumed in Update, so several changes in one frame give one
	/// report.
	/// </summary>
	private bool shouldReportChange;
	
	[HideInInspector]
	public bool isLoading;
	[HideInInspector]
	public float percentLoaded;
	[HideInInspector]
	public int totalComponents;
	/// <summary>
	/// Kept so Update can read the saved scale once loading ends.
	/// </summary>
	private JSONNode loadedMapNode;

	public delegate void OnLoadingCompleteCallback(object target);
	/// <summary>
	/// Called once from Update when the load finishes, with this map as target.
	/// </summary>
	public OnLoadingCompleteCallback OnLoadingComplete {
		set;
		get;
	}

	public delegate void OnLoadingProgressCallback(object target);
    /// <summary>
    /// Called every frame while a load is running, after percentLoaded is updated.
    /// </summary>
    public OnLoadingProgressCallback OnLoadingProgress {
	    set;
	    get;
	}

	public delegate void ChangeCallback();
	/// <summary>
	/// Called by ReportChange.
	/// </summary>
	public ChangeCallback OnChange {
		set;
		get;
	}

	/// <summary>
	/// The prefab lookup must exist before any load, since LoadComponentFromNode reads it.
	/// </summary>
	void Awake() {
		codeComponentPrefabsByName = new Dictionary<string, CodeComponent>();
		foreach (CodeComponent prefab in codeComponentPrefabs) {
			codeComponentPrefabsByName.Add(prefab.name, prefab);
		}

		Reset();
	}

	/// <summary>
	/// Destroys every block under the map and starts fresh lists. Attached blocks are found too,
	/// because attaching makes them children in the hierarchy.
	/// </summary>
	private void Reset() {
		CodeComponent[] codeComponents = transform.GetComponentsInChildren<CodeComponent>();
		foreach (CodeComponent codeComponent in codeComponents) {
			// Unsubscribed first, as Destroy takes effect only at the end of the frame and the
			// block could still raise OnChange until then.
			codeComponent.OnChange -= HandleComponentChange;

			Destroy(codeComponent.gameObject);
		}

		totalComponents = 0;
		procedureComponents = new List<CodeComponent>();
		variableComponents = new List<CodeComponent>();
		componentList = new List<CodeComponent>();
		rootDisplayList = new List<CodeComponent>();
		mainProcedure = null;
	}

	public void Load(JSONNode mapNode) {
		// A load still running would go on adding the previous map's blocks.
		StopAllCoroutines();
		// The old blocks go before the saved position is applied to the map itself.
		Reset();
		loadedMapNode = mapNode;

		// A null node leaves the map empty and starts no coroutine.
		if (mapNode != null) {
			isLoading = true;

			Vector3 position = transform.localPosition;
			position.x = mapNode["x"].AsFloat;
			position.y = mapNode["y"].AsFloat;
			transform.localPosition = position;
			// The map stays at scale one while blocks are built. Update applies the saved scale
			// once loading ends.
			transform.localScale = Vector3.one;

			JSONArray componentsArray = mapNode["components"].AsArray;
			// Counted up front so percentLoaded has a fixed denominator while blocks arrive over
			// many frames.
			totalComponents = CountComponents(componentsArray);

			StartCoroutine(LoadComponents(componentsArray));
		}
	}

	/// <summary>
	/// Sums the subtree counts of the top-level saved blocks.
	/// </summary>
	private int CountComponents(JSONArray componentsArray) {
		int total = 0;

		foreach (JSONNode componentNode in componentsArray) {
			total += CountComponentChildren(componentNode);
		}

		return total;
	}

	/// <summary>
	/// Counts a saved block plus, recursively, the blocks in its six attachment slots. A block
	/// whose mainProcConn holds a block with its own valueConnA child counts 3.
	/// </summary>
	private int CountComponentChildren(JSONNode componentNode) {
		int total = 1; // account for this component
		
		JSONNode attachedMainProcedure = componentNode["mainProcConn"];
		JSONNode attachedAlternateProcedureA = componentNode["altProcConnA"];
		JSONNode attachedAlternateProcedureB = componentNode["altProcConnB"];
		JSONNode attachedValueA = componentNode["valueConnA"];
		JSONNode attachedValueB = componentNode["valueConnB"];
		JSONNode attachedLogic = componentNode["logicConn"];

		if (attachedMainProcedure != null) {
			total += CountComponentChildren(attachedMainProcedure);
		}

		if (attachedAlternateProcedureA != null) {
			total += CountComponentChildren(attachedAlternateProcedureA);
		}

		if (attachedAlternateProcedureB != null) {
			total += CountComponentChildren(attachedAlternateProcedureB);
		}

		if (attachedValueA != null) {
			total += CountComponentChildren(attachedValueA);
		}

		if (attachedValueB != null) {
			total += CountComponentChildren(attachedValueB);
		}

		if (attachedLogic != null) {
			total += CountComponentChildren(attachedLogic);
		}

		return total;
	}

	/// <summary>
	/// Starts one coroutine per top-level block, a frame apart. Those coroutines then run side by
	/// side, so blocks of different trees may be built interleaved.
	/// </summary>
	private IEnumerator LoadComponents(JSONArray componentsArray) {
		foreach (JSONNode componentNode in componentsArray) {
			StartCoroutine(LoadComponentFromNode(componentNode, null));

			yield return null;
		}
	}
	
	/// <summary>
	/// Builds one block and then its attachments, each a frame later, so a parent is positioned and
	/// attached before its children connect to it. A saved type with no prefab is skipped with
	/// the blocks attached to it.
	/// </summary>
	private IEnumerator LoadComponentFromNode(JSONNode componentNode, Connection connectTo) {
		string componentType = (string)componentNode["type"];

		if (!codeComponentPrefabsByName.ContainsKey(componentType)) {
			// CountComponents counted this node's whole subtree, so the same number comes off the
			// total to let progress still reach 1.
			totalComponents -= CountComponentChildren(componentNode);
			yield break;
		}

		CodeComponent codeComponent = (CodeComponent)GameObject.Instantiate(codeComponentPrefabsByName[componentType]);
		// Replaces the clone suffix Unity adds on Instantiate with the type name, the same key
		// used for the prefab lookup.
		codeComponent.name = componentType;
		codeComponent.loadedSettings = componentNode["settings"];

		// The block first goes on top of the root list; an attached block is taken back off it
		// further down.
		AddCodeComponent(codeComponent);

		// Only unattached blocks use saved x and y. Attached ones are placed by their connection.
		if (connectTo == null && componentNode["x"] != null && componentNode["y"] != null) {
			Vector2 componentPosition = new Vector2(componentNode["x"].AsFloat, componentNode["y"].AsFloat);
			codeComponent.transform.localPosition = componentPosition;
		}

		if (componentType == "CodeMain") {
			mainProcedure = codeComponent;
		}

		if (connectTo != null) {
			// Repeats the steps of a drag snap. ExpandInsert pushes any block already on connectTo
			// down by this block's length, the block moves by the offset, and the pair is
			// attached.
			ConnectionPair closestPair = new ConnectionPair(codeComponent.childConnection, connectTo);
			codeComponent.ShowShadowRecursive(closestPair.offset);
			closestPair.ExpandInsert();
			codeComponent.HideShadowRecursive();
			// Casting to Vector2 drops z, so the block ends at z 0 before Attach reparents it.
			codeComponent.transform.position = (Vector2)codeComponent.transform.position + closestPair.offset;
			closestPair.Attach();
			
			// Now a child of connectTo's block, so it no longer takes part in root stacking or
			// saving as a top-level entry.
			RemoveFromRoot(codeComponent);
		}
		
		JSONNode attachedMainProcedure = componentNode["mainProcConn"];
		JSONNode attachedAlternateProcedureA = componentNode["altProcConnA"];
		JSONNode attachedAlternateProcedureB = componentNode["altProcConnB"];
		JSONNode attachedValueA = componentNode["valueConnA"];
		JSONNode attachedValueB = componentNode["valueConnB"];
		JSONNode attachedLogic = componentNode["logicConn"];

		if (attachedMainProcedure != null) {
			// Each present slot waits one more frame, so this block's children start on successive
			// frames, each after its parent is placed.
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedMainProcedure, codeComponent.mainProcedureConnection));
		}

		if (attachedAlternateProcedureA != null) {
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedAlternateProcedureA, codeComponent.alternateProcedureConnectionA));
		}

		if (attachedAlternateProcedureB != null) {
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedAlternateProcedureB, codeComponent.alternateProcedureConnectionB));
		}

		if (attachedValueA != null) {
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedValueA, codeComponent.valueConnectionA));
		}

		if (attachedValueB != null) {
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedValueB, codeComponent.valueConnectionB));
		}

		if (attachedLogic != null) {
			yield return null;

			StartCoroutine(LoadComponentFromNode(attachedLogic, codeComponent.logicConnection));
		}
	}

	void OnDrawGizmos() {
		Bounds bounds = DetermineBounds();
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}

	/// <summary>
	/// Union of the world-space bounds of all renderers under the map. With no renderer it returns
	/// an empty bounds at the origin.
	/// </summary>
	private Bounds DetermineBounds() {
		bool setBounds = false;
		Bounds bounds = new Bounds();

		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			if (!setBounds) {
				bounds = renderer.bounds;
				setBounds = true;
			} else {
				bounds.Encapsulate(renderer.bounds);
			}
		}

		return bounds;
	}

	public void CenterInWindow() {
		Vector3 originalScale = transform.localScale;
		transform.localScale = Vector3.one;
		// Measured at scale one, the scale the tween below ends at, and the current scale is put
		// back before tweening.
		Bounds bounds = DetermineBounds();
		transform.localScale = originalScale;

		// Moving the map by minus the bounds centre brings that centre to the world origin. At
		// position (100,0) with centre (150,20), the target is (-50,-20) and the centre lands at
		// (0,0); z is zeroed by the Vector2 cast.
		Vector2 outPoint = transform.position - bounds.center;

		HOTween.To(transform, 0.25f, 
			new TweenParms()
			.AutoKill(true)
			.Ease(EaseType.EaseOutCubic)
			.Prop("position", (Vector3)outPoint)
			.Prop("localScale", Vector3.one));
	}

	void Update() {
		// moved this to Update to ensure all related connections are updated
		if (shouldReportChange) {
			// Settings are refreshed before OnChange, so listeners run after every block has
			// refreshed.
			RefreshComponentSettings();
			ReportChange();
		}

		if (isLoading) {
			// totalComponents is zero when the loaded array is empty; this gives NaN, so the
			// totalComponents == 0 test below ends loading for an empty map.
			percentLoaded = (float)componentList.Count / (float)totalComponents;
			
			if (OnLoadingProgress != null) {
				OnLoadingProgress(this);
			}

			// Exact equality holds only when the count reaches the total; a saved type with no
			// prefab is taken off the total with its attached blocks, so it cannot hold this below 1.
			if (percentLoaded == 1f || totalComponents == 0) {
				// The saved map scale is read from the x value written by GetSaveData and applied
				// to all three axes.
				transform.localScale = Vector3.one * loadedMapNode["scale"].AsFloat;

				isLoading = false;

				if (OnLoadingComplete != null) {
					OnLoadingComplete(this);
				}
			}
		}
	}

	/// <summary>
	/// The block argument is ignored; only the flag matters.
	/// </summary>
	private void HandleComponentChange(CodeComponent codeComponent) {
		shouldReportChange = true;
	}

	/// <summary>
	/// Clears the flag too, so a direct call from Add, Remove or Snap also covers any change
	/// already pending for Update.
	/// </summary>
	private void ReportChange() {
		if (OnChange != null) {
			OnChange();
		}

		shouldReportChange = false;
	}

	public void AddCodeComponent(CodeComponent codeComponent) {
		codeComponent.gameObject.SetActive(true);
		codeComponent.gameObject.transform.parent = transform;
		// Sets the layer on the block and its whole hierarchy.
		Layering.SetLayerRecursive(codeComponent.gameObject, 11, true);
		
		// The Contains check keeps a block added again from being listed or subscribed twice.
		if (!componentList.Contains(codeComponent)) {
			componentList.Add(codeComponent);
			codeComponent.OnChange += HandleComponentChange;
		}

		// Even a block already on the map is moved to the front of the root list.
		PlaceOnTop(codeComponent);

		if (codeComponent is CodeMain || codeComponent is CodeProcedure) {
			if (!procedureComponents.Contains(codeComponent)) {
				procedureComponents.Add(codeComponent);
			}
		}
		
		// GetVariableOptions casts each entry to CodeWithTextEntry, so only blocks of that kind
		// can go in this list.
		if (codeComponent is CodeMakeGlobal || codeComponent is CodeMakeLocal) {
			if (!variableComponents.Contains(codeComponent)) {
				variableComponents.Add(codeComponent);
			}
		}

		// SetupForMap comes after the block is listed, and the settings refresh then runs over
		// every block, this one included.
		codeComponent.SetupForMap(this);
		RefreshComponentSettings();
		ReportChange();
	}

	public void RemoveCodeComponent(CodeComponent codeComponent) {
		// Holds the block's own component and every block attached below it, inactive ones
		// included, so the whole subtree is removed.
		CodeComponent[] codeComponents = codeComponent.gameObject.GetComponentsInChildren<CodeComponent>(true);
		foreach (CodeComponent componentInHierarchy in codeComponents) {
			RemoveAndDestroy(componentInHierarchy);
		}
		RemoveAndDestroy(codeComponent);

		RefreshComponentSettings();
		ReportChange();
	}

	private void RemoveAndDestroy(CodeComponent codeComponent) {
		// A block already destroyed compares equal to null in Unity and is skipped. The Contains
		// checks make a second call for the same block harmless.
		if (codeComponent != null) {
			if (componentList.Contains(codeComponent)) { componentList.Remove(codeComponent); }
			if (procedureComponents.Contains(codeComponent)) { procedureComponents.Remove(codeComponent); }
			if (variableComponents.Contains(codeComponent)) { variableComponents.Remove(codeComponent); }
			RemoveFromRoot(codeComponent);
			Destroy(codeComponent.gameObject);
		}
	}

	/// <summary>
	/// Moving a block to the end of the root list makes it the front-most; AdjustDisplayList then
	/// recomputes every depth.
	/// </summary>
	public void PlaceOnTop(CodeComponent codeComponent) {
		if (rootDisplayList.Contains(codeComponent)) { rootDisplayList.Remove(codeComponent); }
		rootDisplayList.Add(codeComponent);

		AdjustDisplayList();
	}

	public void RemoveFromRoot(CodeComponent codeComponent) {
		if (rootDisplayList.Contains(codeComponent)) { rootDisplayList.Remove(codeComponent); }
		AdjustDisplayList();
	}

	private void AdjustDisplayList() {
		// this hierarchy management ensures proper depth and 
		// that any setting holders that appear above their components
		// will appear to the right or left based on current component position

		int count = rootDisplayList.Count;
		// The i-th root block gets z = -i, so later entries sit at lower z. With three roots, z is
		// 0, -1 and -2.
		for (int i = 0; i < count; i++) {
			CodeComponent codeComponent = rootDisplayList[i];
			Vector3 position = codeComponent.transform.localPosition;
			position = new Vector3(position.x, position.y, -i);
			codeComponent.transform.localPosition = position;
		}

		// offset the settings holders by the number of root components
		count = componentList.Count;
		for (int i = 0; i < count; i++) {
			CodeComponent codeComponent = componentList[i];
			// Every block, attached ones too, receives the current root count.
			codeComponent.OffsetSettingsHolder(rootDisplayList.Count);
		}
	}

	public void RefreshComponentSettings() {
		foreach (CodeComponent codeComponent in componentList) {
			codeComponent.RefreshSettings();
		}
	}

	/// <summary>
	/// A null argument just deselects the current block and stops any pan.
	/// </summary>
	public void SelectComponent(CodeComponent codeComponent) {
		if (selectedComponent != null) {
			selectedComponent.Deselect();
		}

		CancelPan();

		selectedComponent = codeComponent;

		if (selectedComponent) {
			selectedComponent.Select();
			PanToComponent(selectedComponent);
		}
	}

	public void PanToComponent(CodeComponent codeComponent) {
		// The settings holder's position in map space, with depth dropped.
		Vector3 holderPosition = transform.InverseTransformPoint(codeComponent.settingsHolder.position);
		holderPosition.z = 0;
		// The view shifts 200 units away from the side the holder sits on relative to its block.
		float swayDirection = codeComponent.settingsHolder.localPosition.x > 0 ? -200f : 200f;

		// Negating and scaling by the map's x scale moves the holder towards the parent's origin;
		// the sway and 400 upward follow. A holder at map point (300,100), scale 0.5 and on the
		// right gives a target of (-350,350).
		Vector3 targetPosition = -holderPosition * transform.localScale.x;
		targetPosition.x += swayDirection;
		targetPosition.y += 400;

		HOTween.To(transform, 0.5f, 
			new TweenParms()
			.AutoKill(true)
			.Ease(EaseType.EaseOutCubic)
			.Prop("localPosition", targetPosition));
	}

	public void CancelPan() {
		// Stops every HOTween on the map transform, the CenterInWindow tween included.
		HOTween.Kill(transform);
	}

	public void PreviewDelete(CodeComponent codeComponent) {
		if (previewPair != null) {
			// Any block pushed aside by the last preview goes back to where it was.
			previewPair.CollapseInsert();
		}
		
		codeComponent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Undoes the last preview before looking again, so a block pushed aside by it returns first.
	/// It then shows the shadow and expands the insert for the new nearest pair, or hides the
	/// shadow when none is in range.
	/// </summary>
	public void PreviewPlacement(CodeComponent codeComponent) {
		if (previewPair != null) {
			previewPair.CollapseInsert();
		}
		
		codeComponent.gameObject.SetActive(true);
		previewPair = FindClosestConnectionPair(codeComponent);
		
		if (previewPair != null) {
			codeComponent.ShowShadowRecursive(previewPair.offset);
			previewPair.ExpandInsert();
		} else {
			codeComponent.HideShadowRecursive();
		}
	}

	public void SnapPlacement(CodeComponent codeComponent) {
		codeComponent.HideShadowRecursive();

		if (previewPair != null) {
			// Moving by the offset lines the two connections up before Attach reparents the block.
			codeComponent.transform.position = (Vector2)codeComponent.transform.position + previewPair.offset;
			previewPair.Attach();
		}

		// When the dragged block's connection has the child role, the block now hangs from another
		// one and leaves the root list. With no pair, or with the dragged block as parent, it goes
		// on top.
		if (previewPair != null && previewPair.connectionA.role == ConnectionRole.Child) {
			RemoveFromRoot(codeComponent);
		} else {
			PlaceOnTop(codeComponent);
		}

		// When the dragged block is the parent, the block it now holds stops being a root.
		if (previewPair != null && previewPair.connectionA.role == ConnectionRole.Parent) {
			RemoveFromRoot(previewPair.connectionB.parentComponent);
		}

		previewPair = null;

		ReportChange();
	}
	
	/// <summary>
	/// Looks over every free connection on the dragged block and the blocks attached under it, and
	/// keeps the pair with the smallest offset. Those same connections are passed on as exclusions,
	/// so the block cannot snap to itself or its own subtree.
	/// </summary>
	private ConnectionPair FindClosestConnectionPair(CodeComponent codeComponent) {
		ConnectionPair closestConnectionPair = null;

		Connection[] connections = codeComponent.transform.GetComponentsInChildren<Connection>();
		foreach (Connection connection in connections) {
			// A connection already in use cannot start a new pair.
			if (connection.attachedConnection != null) { continue; }
			ConnectionPair closestPair = FindClosestConnection(connection, connections);
			if (closestPair != null) {
				if (closestConnectionPair == null || closestPair.offset.magnitude < closestConnectionPair.offset.magnitude) {
					closestConnectionPair = closestPair;
				}
			}
		}
		
		return closestConnectionPair;
	}

	/// <summary>
	/// Scans every connection of every block on the map and keeps possible pairs within
	/// minimumSnapDistance. With offsets of 40 and 70, 70 is past 60 and 40 wins; on equal offsets
	/// the first found stays, as the test is strict.
	/// </summary>
	private ConnectionPair FindClosestConnection(Connection connection, Connection[] excludeConnections) {
		ConnectionPair closestConnectionPair = null;

		foreach (CodeComponent otherCodeComponent in componentList) {
			foreach (Connection otherConnection in otherCodeComponent.connections) {
				if (Array.IndexOf(excludeConnections, otherConnection) >= 0) { continue; }
				
				if (connection.IsConnectionPossible(otherConnection)) {
					ConnectionPair closestPair = new ConnectionPair(connection, otherConnection);

					if (closestPair.offset.magnitude <= minimumSnapDistance) {
						if (closestConnectionPair == null || closestPair.offset.magnitude < closestConnectionPair.offset.magnitude) {
							closestConnectionPair = closestPair;
						}
					}
				}
			}
		}

		return closestConnectionPair;
	}

	/// <summary>
	/// Label and value are both the variable block's text.
	/// </summary>
	public OptionData[] GetVariableOptions() {
		OptionData[] items = new OptionData[variableComponents.Count];

		int index = 0;

		// The foreach casts each entry to CodeWithTextEntry, so an entry of any other type throws
		// InvalidCastException.
		foreach (CodeWithTextEntry codeComponent in variableComponents) {
			items[index].label = codeComponent.GetValue();
			items[index].value = codeComponent.GetValue();
			index++;
		}

		return items;
	}

	public OptionData[] GetProcedureOptions() {
		// Sized for the whole list and cut to the procedures written below, as the main procedure
		// is counted there but skipped, not being a CodeWithTextEntry.
		OptionData[] items = new OptionData[procedureComponents.Count];

		int index = 0;

		foreach (CodeComponent codeComponent in procedureComponents) {
			CodeWithTextEntry code = codeComponent as CodeWithTextEntry;

			if (code != null) {
				items[index].label = code.GetValue();
				items[index].value = code.GetValue();
				index++;
			}
		}

		// With the main block and two named procedures, the array starts at 3 and is cut to 2.
		System.Array.Resize(ref items, index);
		return items;
	}

	/// <summary>
	/// Stores position, one scale value, and the root blocks in stacking order. A load adds them in
	/// array order, each going on top, so the stacking order is kept.
	/// </summary>
	public JSONClass GetSaveData() {
		JSONClass mapNode = new JSONClass();

		mapNode["x"].AsFloat = transform.localPosition.x;
		mapNode["y"].AsFloat = transform.localPosition.y;
		mapNode["scale"].AsFloat = transform.localScale.x;

		int count = rootDisplayList.Count;
		JSONArray componentNodes = new JSONArray();
		for (int i = 0; i < count; i++) {
			CodeComponent codeComponent = rootDisplayList[i];
			componentNodes[i] = codeComponent.GetSaveData(true);
		}
		mapNode.Add("components", componentNodes);

		return mapNode;
	}
}
