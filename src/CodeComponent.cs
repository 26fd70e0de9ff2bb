using UnityEngine;
using SimpleJSON;

/// <summary>
/// Base for editor code blocks; a subclass builds its settings controls in CustomizeSettings, shows
/// its value through SetValue, writes code in GenerateComponentCode and saves its choice in
/// GetSaveSettings.
/// </summary>
public class CodeComponent : MonoBehaviour
{
	public string settingsTitle = "Settings Title";
	public string settingsDescription = "Settings Description";
	[HideInInspector]
	public Transform settingsHolder;
	
	public delegate void ChangeCallback(CodeComponent codeComponent);
	public ChangeCallback OnChange { get; set; }

	protected Transform baseTransform;
	protected GameObject shadow;
	protected tk2dBaseSprite baseSprite;
	protected Transform contentTransform;
	protected Transform iconTransform;
	protected tk2dBaseSprite iconSprite;
	protected Transform branchTransform;
	protected tk2dBaseSprite branchSprite;
	protected Transform blockTransform;
	protected tk2dBaseSprite blockSprite;
	protected Transform leftSideTransform;
	protected tk2dBaseSprite leftSideSprite;
	protected Transform rightSideTransform;
	protected tk2dBaseSprite rightSideSprite;
	protected Transform labelTransform;
	protected tk2dSlicedSprite labelSprite;
	protected tk2dTextMesh labelText;
	protected Transform valueTransform;
	protected tk2dSlicedSprite valueSprite;
	protected tk2dTextMesh valueText;

	/// <summary>
	/// Whether this CodeComponent is selected.
	/// </summary>
	protected bool _selected = false;

	/// <summary>
	/// The colors to use for the settings UI created by this CodeComponent.
	/// </summary>
	public ColorSet settingsColorSet;

	/// <summary>
	/// Gray, 255 alpha for adding shadows to attachments. These exact values
	/// are necessary for the shadow-rendering camera.
	/// </summary>
	public static Color ShadowColor = new Color(0.85f, 0.85f, 0.85f);
	public static Color GreyLight = new Color(204f/255f, 204f/255f, 204f/255f);
	public static Color GreyMedium = new Color(153f/255f, 153f/255f, 153f/255f);
	public static Color GreyDark = new Color(102f/255f, 102f/255f, 102f/255f);

	protected Color originalBaseColor;
	protected Color originalIconColor;
	protected Color originalLabelColor;
	protected Color originalValueColor;
	protected Color originalBranchColor;
	protected Color originalBlockColor;
	protected Color originalLeftSideColor;
	protected Color originalRightSideColor;

	protected int valueAreaWidth;

	protected SettingsPopup settingsPopup;

	public CodeComponent menuPrefab;
	public CodeComponent mapPrefab;


	/// <summary>
	/// Holds the connection for the next block in a main procedure - like if x, for example.
	/// </summary>
	public Connection mainProcedureConnection;

	/// <summary>
	/// Holds a connection for an alternate path: else.
	/// </summary>
	public Connection alternateProcedureConnectionA;

	/// <summary>
	/// Holds a second connection for an alternate path: else if.
	/// </summary>
	public Connection alternateProcedureConnectionB;


	/// <summary>
	/// Holds a value to compute something: checkpoint (number of checkpoints to win), for example.
	/// </summary>
	public Connection valueConnectionA;

	/// <summary>
	/// Holds a value to compute something: movement speed, for example.
	/// </summary>
	public Connection valueConnectionB;

	/// <summary>
	/// Holds a predicate to determine if something is true or false: if x is pressed, for example.
	/// </summary>
	public Connection logicConnection;

	/// <summary>
	/// Holds an optional child to determine additional behaviors: map cell, for example. If we get more
	/// components with children, we'll probably want to implement a clone and modifying approach, to support
	/// things like a move up component that uses a map cell.
	/// </summary>
	[HideInInspector]
	public Connection childConnection;

	/// <summary>
	/// Holds connections attached to the component, where we have fields for them defined. This is used to control
	/// where in component stack we're saving and loading.
	/// </summary>
	[HideInInspector]
	public Connection[] connections;

	[HideInInspector]
	public JSONNode loadedSettings;

	protected TitleUIManager titleManager;
	private bool valueChanged = false;
	private string previousValue = string.Empty;

	void Awake()
	{
		// Found once per block in Awake; settings popups, control and variable lists, and
		// deselection all go through this manager, so one must exist in the scene.
		titleManager = GameObject.FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;

		// "Base" must exist as a child, since its sprite and color are read below without a check;
		// every other part is optional and left null when absent.
		baseTransform = transform.Find("Base");
		settingsHolder = transform.Find("SettingsHolder");
		contentTransform = baseTransform.Find("Content");

		// Base
		baseSprite = baseTransform.GetComponent<tk2dBaseSprite>();
		originalBaseColor = baseSprite.color;

		// Icon
		iconTransform = baseTransform.Find("Icon");
		if(iconTransform)
		{
			iconSprite = iconTransform.GetComponent<tk2dBaseSprite>();
		}
		if(iconSprite)
		{
			originalIconColor = iconSprite.color;
		}

		// Branch
		branchTransform = baseTransform.Find("Branch");
		if(branchTransform)
		{
			branchSprite = branchTransform.GetComponent<tk2dBaseSprite>();
		}
		if(branchSprite)
		{
			originalBranchColor = branchSprite.color;
		}

		// Block
		blockTransform = baseTransform.Find("Block");
		if(blockTransform)
		{
			blockSprite = blockTransform.GetComponent<tk2dBaseSprite>();
		}
		if(blockSprite)
		{
			originalBlockColor = blockSprite.color;
		}

		// Left side
		leftSideTransform = baseTransform.Find("LeftSide");
		if(leftSideTransform)
		{
			leftSideSprite = leftSideTransform.GetComponent<tk2dBaseSprite>();
		}
		if(leftSideSprite)
		{
			originalLeftSideColor = leftSideSprite.color;
		}

		// Right side
		rightSideTransform = baseTransform.Find("RightSide");
		if(rightSideTransform)
		{
			rightSideSprite = rightSideTransform.GetComponent<tk2dBaseSprite>();
		}
		if(rightSideSprite)
		{
			originalRightSideColor = rightSideSprite.color;
		}

		// Content
		if(contentTransform)
		{
			// Label
			labelTransform = contentTransform.Find("Label");
			if(labelTransform)
			{
				labelSprite = labelTransform.GetComponent<tk2dSlicedSprite>();
			}
			// The text mesh is looked up whenever the Label child exists, even when it has no
			// sliced sprite of its own.
			if(labelTransform)
			{
				labelText = labelTransform.GetComponentInChildren<tk2dTextMesh>();
			}
			if(labelSprite)
			{
				originalLabelColor = labelSprite.color;
			}

			// Value
			valueTransform = contentTransform.Find("Value");
			if(valueTransform)
			{
				valueSprite = valueTransform.GetComponent<tk2dSlicedSprite>();
			}
			if(valueTransform)
			{
				valueText = valueTransform.GetComponentInChildren<tk2dTextMesh>();
			}
			if(valueSprite)
			{
				originalValueColor = valueSprite.color;
			}

			// Value area width
			if(valueSprite)
			{
				if(labelSprite)
				{
					valueAreaWidth = Mathf.RoundToInt(valueSprite.dimensions.x - labelSprite.dimensions.x - 10);
				}
				else
				{
					valueAreaWidth = Mathf.RoundToInt(valueSprite.dimensions.x - 10);
				}
			}
		}
	}

	/// <summary>
	/// Wires this block to its map: finds connections if none were set, builds the settings popup
	/// once, then shows the current value.
	/// </summary>
	public void SetupForMap(ComponentMap map)
	{
		componentMap = map;

		// Connections are gathered only when the array is empty, so a list filled in beforehand is
		// kept and Setup is not run on it again.
		if(connections.Length == 0)
		{
			// GetComponentsInChildren also returns connections on blocks already nested under this
			// one, so those can end up in this array as well.
			connections = this.transform.GetComponentsInChildren<Connection>();
			foreach(Connection connection in connections)
			{
				connection.Setup();
				if(connection.role == ConnectionRole.Child)
				{
					childConnection = connection;
				}
			}
		}

		SetupSettingsPopup();
		UpdateValue();
	}

	/// <summary>
	/// Pushes the popup holder toward the camera by one more than the offset, so offset 0 gives z =
	/// -1 and larger offsets draw further in front.
	/// </summary>
	public void OffsetSettingsHolder(int offset)
	{
		if(settingsHolder != null)
		{
			settingsHolder.transform.localPosition = new Vector3(settingsHolder.transform.localPosition.x,
																 settingsHolder.transform.localPosition.y,
																 -(offset + 1));
		}
	}

	private void SetupSettingsPopup()
	{
		if(settingsPopup == null)
		{
			// Built only once; later calls reuse the same popup, so CustomizeSettings and the
			// close handler are never added twice.
			settingsPopup = GameObject.Instantiate(titleManager.SettingsPopupPrefab) as SettingsPopup;
			settingsPopup.transform.parent = settingsHolder;
			settingsPopup.transform.localPosition = Vector2.zero;
			settingsPopup.gameObject.SetActive(false);
			// The popup arrow points to the side the holder sits on: right for positive local x,
			// otherwise left.
			string arrowDirection = settingsHolder.localPosition.x > 0 ? "right" : "left";
			settingsPopup.Setup(settingsTitle, settingsDescription, settingsColorSet, componentMap.transform, arrowDirection);
			// Subclasses add their controls here, after Setup, so settingsPopup and titleManager
			// are ready but the popup is still hidden.
			CustomizeSettings();

			// Close button handling
			settingsPopup.closeButton.OnClick += HandleSettingsCloseButton;

			// Runs after CustomizeSettings so the controls it added also move to sorting layer 1.
			Layering.SetSortingLayerRecursive(settingsHolder.gameObject, 1, true);
		}
	}

	protected virtual void CustomizeSettings() {}

	public virtual void LoadSettings()
	{
		// Override in subclass
	}

	public virtual void RefreshSettings()
	{
		LoadSettings();
		UpdateValue();
	}

	/// <summary>
	/// Fires OnChange only when SetValue saw a new string since the last call, then clears the flag
	/// so one change is reported once.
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
	/// Stores the value even when unchanged so the next call compares against it; the first call
	/// with an empty string does not count as a change.
	/// </summary>
	protected void SetValue(string value, bool truncate = true)
	{
		if(value != previousValue)
		{
			if(truncate)
			{
				valueText.text = TextUtils.TruncateStringToFitWidth(valueText, value, valueAreaWidth, "...");
			}
			else
			{
				valueText.text = value;
			}
			valueChanged = true;
		}
		previousValue = value;
	}

	#region Settings
	private void HandleSettingsCloseButton()
	{
		titleManager.DeselectComponent();
	}
	#endregion

	#region Connections

	/// <summary>
	/// Detaches self from anything we're connected to as a result of the child connection.
	/// </summary>
	public void DetachFromParent()
	{
		foreach(Connection connection in connections)
		{
			if(connection.role == ConnectionRole.Child)
			{
				connection.Detach();
			}
		}
	}
	#endregion

	#region Shadow
	/// <summary>
	/// GetComponentsInChildren includes this block, so it and every nested block get a shadow at
	/// the same offset.
	/// </summary>
	public void ShowShadowRecursive(Vector2 offset)
	{
		CodeComponent[] codeComponents = this.transform.GetComponentsInChildren<CodeComponent>();
		foreach(CodeComponent codeComponent in codeComponents)
		{
			codeComponent.ShowShadow(offset);
		}
	}

	/// <summary>
	/// Position is set in world space from the base plus offset, then z is forced to a local 10 so
	/// the shadow draws behind the block.
	/// </summary>
	public void ShowShadow(Vector2 offset)
	{
		GenerateShadow();
		shadow.SetActive(true);
		shadow.transform.position = (Vector2)baseTransform.position + offset;
		shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x,
													 shadow.transform.localPosition.y,
													 10);
	}

	public void HideShadowRecursive()
	{
		CodeComponent[] codeComponents = this.transform.GetComponentsInChildren<CodeComponent>();
		foreach(CodeComponent codeComponent in codeComponents)
		{
			codeComponent.HideShadow();
		}
	}

	public void HideShadow()
	{
		GenerateShadow();
		shadow.SetActive(false);
	}
	
	/// <summary>
	/// Makes the shadow lazily from a copy of the base, only once per block, and keeps it hidden
	/// until ShowShadow.
	/// </summary>
	protected void GenerateShadow()
	{
		if(shadow == null)
		{
			shadow = GameObject.Instantiate(baseTransform.gameObject) as GameObject;
			shadow.name = "Shadow";
			shadow.transform.parent = this.transform;
			shadow.transform.localScale = Vector3.one;
			// The copy starts 300 units to the right until ShowShadow places it.
			shadow.transform.localPosition = Vector3.right * 300;
	
			// Remove any child attachment stuff so we don't look bad
			if(contentTransform)
			{
				// Content and Icon are removed only when the original has them, since Find on the
				// copy returns null otherwise.
				GameObject.Destroy(shadow.transform.Find("Content").gameObject);
			}
			if(iconTransform)
			{
				GameObject.Destroy(shadow.transform.Find("Icon").gameObject);
			}
			// Connections and nested blocks are removed from the copy so it cannot join, be found
			// as a block, or hold children.
			Connection[] connections = shadow.GetComponentsInChildren<Connection>();
			foreach(Connection connection in connections)
			{
				GameObject.Destroy(connection);
			}
			CodeComponent[] codeComponents = shadow.GetComponentsInChildren<CodeComponent>();
			foreach(CodeComponent codeComponent in codeComponents)
			{
				GameObject.Destroy(codeComponent.gameObject);
			}

			tk2dBaseSprite[] sprites = shadow.GetComponentsInChildren<tk2dBaseSprite>();
			foreach(tk2dBaseSprite sprite in sprites)
			{
				// Every sprite left on the copy is flat shadow grey, which the shadow camera
				// expects.
				sprite.color = ShadowColor;
			}

			shadow.SetActive(false);
		}
	}
	#endregion

	#region Selection
	/// <summary>
	/// Sets fixed greys on each part that exists; UnHighlight puts back the colors read in Awake.
	/// </summary>
	public void Highlight(bool includeChildren)
	{
		// Color
		baseSprite.color = GreyMedium;
		if(iconSprite)
		{
			iconSprite.color = GreyDark;
		}
		if(labelSprite)
		{
			labelSprite.color = GreyLight;
		}
		if(branchSprite)
		{
			branchSprite.color = GreyMedium;
		}
		if(blockSprite)
		{
			blockSprite.color = GreyMedium;
		}
		if(leftSideSprite)
		{
			leftSideSprite.color = GreyMedium;
		}
		if(rightSideSprite)
		{
			rightSideSprite.color = GreyMedium;
		}

		// Connector highlighting
		foreach(Connection connection in connections)
		{
			connection.Highlight();
		}

		if(includeChildren)
		{
			// The list includes this block, so it is painted twice; the false argument stops each
			// child from walking its own children again.
			CodeComponent[] codeComponents = this.gameObject.GetComponentsInChildren<CodeComponent>();
			foreach(CodeComponent codeComponent in codeComponents)
			{
				codeComponent.Highlight(false);
			}
		}
	}
	
	public void UnHighlight(bool includeChildren)
	{
		// Color
		baseSprite.color = originalBaseColor;
		if(iconSprite)
		{
			iconSprite.color = originalIconColor;
		}
		if(labelSprite)
		{
			labelSprite.color = originalLabelColor;
		}
		if(branchSprite)
		{
			branchSprite.color = originalBranchColor;
		}
		if(blockSprite)
		{
			blockSprite.color = originalBlockColor;
		}
		if(leftSideSprite)
		{
			leftSideSprite.color = originalLeftSideColor;
		}
		if(rightSideSprite)
		{
			rightSideSprite.color = originalRightSideColor;
		}

		// Connector highlighting
		foreach(Connection connection in connections)
		{
			connection.UnHighlight();
		}

		if(includeChildren)
		{
			CodeComponent[] codeComponents = this.gameObject.GetComponentsInChildren<CodeComponent>();
			foreach(CodeComponent codeComponent in codeComponents)
			{
				codeComponent.UnHighlight(false);
			}
		}
	}
	
	public void Select()
	{
		_selected = true;
		Highlight(false);

		// The popup exists only after SetupForMap; before that Select only highlights.
		if(settingsPopup != null)
		{
			settingsPopup.Show();
			RefreshSettings();
			// Saved settings are applied once when the block is first selected, then dropped so
			// later selections keep the choices made in the popup.
			loadedSettings = null;
		}
	}
	
	public void Deselect()
	{
		_selected = false;
		UnHighlight(false);
		
		if(settingsPopup != null)
		{
			settingsPopup.Hide();
		}

		// Reports a value change made while the popup was open, if one has not been reported yet.
		UpdateValue();
	}
	#endregion

	#region Codegen
	
	/// <summary>
	/// Override this function to implement a specific code generator in your subclass. Other methods are
	/// optional. GenerateComponentCode is the ONLY requried code generator method.
	/// </summary>
	protected virtual string GenerateComponentCode()
	{
		return CodeGenerator.Line("//TODO: override GenerateCode for: " + this.name);
	}

	/// <summary>
	/// Calls GenerateCode on all attached connections.
	/// 
	/// Note: you may override this in your component to handle more complex nesting cases. GenCode is called on self, 
	/// and then within LaunchComponent.GenerateCode. You may also override LaunchComponent.GenerateCode to change the
	/// order these are generated in.
	/// </summary>
	public virtual string GenerateCode()
	{
		// Code for this component
		string code = GenerateComponentCode();

		// Code for the next component in the chain
		if(mainProcedureConnection != null && mainProcedureConnection.attachedConnection != null)
		{
			// Follows the main chain only; value, logic and alternate branches must be written by
			// the subclass's GenerateComponentCode.
			code += mainProcedureConnection.attachedConnection.parentComponent.GenerateCode();
		}

		return code;
	}

	/// <summary>
	/// Walks value, logic and alternate children before the next main block, so their declarations
	/// come first in that order.
	/// </summary>
	protected virtual void GenerateInitCode()
	{
		// Code generation for init - this allows us to declare helper functions and 
		// set up stuff like event handlers. An example of this is the StartedInputHandlingComponent.
		// NOTE: Init components must declare private static fields - this is because there can be more
		// than one Map, added via level gens.

		// Give children a chance to declare private static fields
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null)
		{
			valueConnectionA.attachedConnection.parentComponent.GenerateInitCode();
		}

		if(valueConnectionB != null && valueConnectionB.attachedConnection != null)
		{
			valueConnectionB.attachedConnection.parentComponent.GenerateInitCode();
		}

		if(logicConnection != null && logicConnection.attachedConnection != null)
		{
			logicConnection.attachedConnection.parentComponent.GenerateInitCode();
		}

		if(alternateProcedureConnectionA != null && alternateProcedureConnectionA.attachedConnection != null)
		{
			alternateProcedureConnectionA.attachedConnection.parentComponent.GenerateInitCode();
		}

		if(alternateProcedureConnectionB != null && alternateProcedureConnectionB.attachedConnection != null)
		{
			alternateProcedureConnectionB.attachedConnection.parentComponent.GenerateInitCode();
		}

		// Give children a chance to declare private static fields
		if(mainProcedureConnection != null && mainProcedureConnection.attachedConnection != null)
		{
			mainProcedureConnection.attachedConnection.parentComponent.GenerateInitCode();
		}
	}

	/// <summary>
	/// Override this if you have additional static fields to declare, to handle
	/// more complex cases - see the StartedInputHandlingComponent for an example.
	/// </summary>
	public virtual void GenerateInit()
	{
		// Declare any parent component's static fields
		GenerateInitCode();

		// Code generation for any children init blocks
		if(mainProcedureConnection != null && mainProcedureConnection.attachedConnection != null)
		{
			// Each main block recurses down the chain; GenerateInitCode already covers non-main
			// children of this block.
			mainProcedureConnection.attachedConnection.parentComponent.GenerateInit();
		}
	}

	public virtual string GenerateDefinition()
	{
		return string.Empty;
	}
	#endregion

	#region Save/Load

	protected ComponentMap componentMap;

	/// <summary>
	/// Get JSON encoding of this component and all attached components.
	/// </summary>
	/// <returns>
	/// A <see cref="JSONClass"/>
	/// </returns>
	public virtual JSONClass GetSaveData(bool includePosition = false)
	{
		JSONClass jsonObj = new JSONClass();
		// The saved type is the runtime class name, so renaming a subclass leaves old saves
		// pointing at a missing type.
		jsonObj["type"] = this.GetType().ToString();

		// Only the block passed in may save its position; attached blocks save without it, since
		// their place comes from the connection.
		if(includePosition)
		{
			jsonObj["x"].AsFloat = this.transform.localPosition.x;
			jsonObj["y"].AsFloat = this.transform.localPosition.y;
		}

		if(mainProcedureConnection != null && mainProcedureConnection.attachedConnection != null)
		{
			jsonObj["mainProcConn"] = mainProcedureConnection.attachedConnection.parentComponent.GetSaveData();
		}

		if(alternateProcedureConnectionA != null && alternateProcedureConnectionA.attachedConnection != null)
		{
			jsonObj["altProcConnA"] = alternateProcedureConnectionA.attachedConnection.parentComponent.GetSaveData();
		}

		if(alternateProcedureConnectionB != null && alternateProcedureConnectionB.attachedConnection != null)
		{
			jsonObj["altProcConnB"] = alternateProcedureConnectionB.attachedConnection.parentComponent.GetSaveData();
		}

		if(valueConnectionA != null && valueConnectionA.attachedConnection != null)
		{
			jsonObj["valueConnA"] = valueConnectionA.attachedConnection.parentComponent.GetSaveData();
		}

		if(valueConnectionB != null && valueConnectionB.attachedConnection != null)
		{
			jsonObj["valueConnB"] = valueConnectionB.attachedConnection.parentComponent.GetSaveData();
		}

		if(logicConnection != null && logicConnection.attachedConnection != null)
		{
			jsonObj["logicConn"] = logicConnection.attachedConnection.parentComponent.GetSaveData();
		}

		// Subclass implements - gets settings data
		JSONClass settings = GetSaveSettings();
		if(settings != null)
		{
			jsonObj["settings"] = settings;
		}
		
		return jsonObj;
	}
	
	/// <summary>
	/// Override in subclass to save specific component selection.
	/// 
	/// Tip: if you just want to save a single string (i.e. a dropdown), look at CodeWithDropdown's implementation.
	/// </summary>
	protected virtual JSONClass GetSaveSettings()
	{
		return null;
	}
	#endregion

}
