/*
 * Drives the status bar that compiles the current program online, uploads the hex to a brain
 * through the BrainManager singleton, and shows upload progress, sensor readings and the bridge
 * state. Compiling runs from HandleCompileButton through CompileOnline to BrainManager, whose
 * success, progress and completion events move uploadState through Compiling, Uploading and back
 * to Connected. The uploadState setter shows the one state object matching the enum. Each frame,
 * Update refits the columns to the screen width, mirrors the running flag, polls sensor values and
 * bridge state, and resends sensor types once per second. On iPhone, a brain selection dialog
 * slides up over a fading blocker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class StatusTray : MonoBehaviour {
	
	/// <summary>
	/// Member order matters: AdjustState treats each value's integer as an index into uploadStates.
	/// </summary>
	public enum UploadState{
		Disconnected,
		Connected,
		Compiling,
		Uploading,
		Running
	};
	
	public bool debugMode;
	
    public tk2dCamera UICamera;
    public TitleUIManager titleManager;

    public Transform background;

    public tk2dSlicedSprite connectionColumn;

    public Transform messagesColumn;
    public Transform messagesColumnTitle;
    public tk2dSlicedSprite sensorsColumn;
    public tk2dSlicedSprite downloadColumn;

    public StatusMessage statusMessage;
    public tk2dTextMesh statusDebug;
	
	public SensorField[] sensorFields;
	
	public GameObject[] uploadStates;

    public tk2dUIItem compileButton;
	public tk2dUIItem stopButton;
	public tk2dUIItem startButton;
	
	public ProgressBar progressBar;
	
	public GameObject connectedIcon;
	public GameObject connectingIcon;
	tk2dSprite statusIcon;

    public tk2dSlicedSprite runBar;
	
	/// <summary>
	/// Seconds between sensor type pushes in Update.
	/// </summary>
	private float typesUpdateRate = 1.0f;
	[HideInInspector]
	private UploadState _state = UploadState.Disconnected;
	private string compilingCode;
	[HideInInspector]
	public string compiledHex;
	
	/// <summary>
	/// Accumulated seconds since the last sensor type push, reset to 0 after each push.
	/// </summary>
	private float timeSinceTypesUpdate;

    private Transform messagesScroll;
    private BoxCollider messagesCollider;
    private tk2dTextMesh messagesText;
    private tk2dSlicedSprite messagesBG;
    private tk2dUIMask messagesTopMask;
    private tk2dUIMask messagesBottomMask;
    private Transform scrollbar;
	
	public tk2dUIItem brainButton;
	public tk2dTextMesh brainButtonLabel;
	
	public SelectBrainDialog selectBrainDialog;
	public tk2dBaseSprite blocker;
	private Color blockerColor;
	private Vector3 selectBrainDialogShowPosition;
	private Vector3 selectBrainDialogHidePosition;
	
	private bool allowBrainSelect = false;
	
	/// <summary>
	/// Every assignment, even of the same value, reapplies the visible state objects.
	/// </summary>
	public UploadState uploadState
	{
		get { return _state; }
		set 
		{ 
			_state = value;
			AdjustState();
		}
	}

    void Awake ()
    {
        statusIcon = connectedIcon.GetComponent<tk2dSprite>();
        statusIcon.SetSprite("IconGears");
        connectingIcon.SetActive(false);
        connectedIcon.SetActive(true);

		// Brain selection is offered only on iPhone; SetupStatusSection and Update branch on this.
		allowBrainSelect = Application.platform == RuntimePlatform.IPhonePlayer;
		
		// Brain selection dialog
		blockerColor = blocker.color;
		
		selectBrainDialogShowPosition = selectBrainDialog.transform.localPosition;
		selectBrainDialogHidePosition = selectBrainDialogShowPosition;
		// The dialog's scene position becomes the shown pose; hidden is 1000 units lower.
		selectBrainDialogHidePosition.y -= 1000;
		
		HideSelectBrainDialog(false);
    }
		
	// Use this for initialization
	void Start ()
	{
        // These children are looked up by name. AdjustForResolution needs them, so it must run
        // after these lookups.
        messagesScroll = messagesColumn.FindChild("ScrollableArea");
        messagesCollider = messagesScroll.GetComponent<BoxCollider>();
        messagesText = messagesScroll.transform.FindChild("Content").FindChild("Body").GetComponent<tk2dTextMesh>();
        messagesBG = messagesScroll.transform.FindChild("ListBackground").GetComponent<tk2dSlicedSprite>();
        messagesTopMask = messagesScroll.transform.FindChild("MaskTop").GetComponent<tk2dUIMask>();
        messagesBottomMask = messagesScroll.transform.FindChild("MaskBottom").GetComponent<tk2dUIMask>();
        scrollbar = messagesScroll.transform.Find("ScrollBar");

        AdjustForResolution();

        for (int i = 0, l = sensorFields.Length; i < l; i++)
        {
            SensorField field = sensorFields[i];
            // Initial labels are the bare index; Update later appends a sensor suffix.
            field.labelTextMesh.text = i.ToString();
        }

		// Shows the Connected state object before any interaction.
		uploadState = UploadState.Connected;
			
		compileButton.OnClick += HandleCompileButton;
		stopButton.OnClick += HandleStopButton;
		startButton.OnClick += HandleStartButton;
		brainButton.OnClick += HandleBrainButton;
			
		SetupStatusSection();
		
		BrainManager.Instance.OnMessage += HandleBrainMessage;
		BrainManager.Instance.OnCompileSuccess +=  HandleCompileSuccess;
		BrainManager.Instance.OnCompileFail +=  HandleCompileFail;
		BrainManager.Instance.OnUploadProgress += HandleUploadProgress;
		BrainManager.Instance.OnUploadComplete += HandleUploadComplete;

        runBar.gameObject.SetActive(false);
	}

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps repeated enable cycles from stacking
    /// handlers.
    /// </summary>
    public void OnEnable ()
    {
        selectBrainDialog.yesButton.OnClickUIItem += HandleSelectBrainDialog;
        selectBrainDialog.noButton.OnClickUIItem += HandleSelectBrainDialog;

        connectedIcon.GetComponent<tk2dUIItem>().OnClick += HandleConnectButton;
    }
    public void OnDisable ()
    {
        selectBrainDialog.yesButton.OnClickUIItem -= HandleSelectBrainDialog;
        selectBrainDialog.noButton.OnClickUIItem -= HandleSelectBrainDialog;

        connectedIcon.GetComponent<tk2dUIItem>().OnClick -= HandleConnectButton;
    }

    /// <summary>
    /// The handlers Start gave BrainManager go with the tray, as the manager may outlive it.
    /// </summary>
    void OnDestroy ()
    {
        if (BrainManager.Instance != null)
        {
            BrainManager.Instance.OnMessage -= HandleBrainMessage;
            BrainManager.Instance.OnCompileSuccess -= HandleCompileSuccess;
            BrainManager.Instance.OnCompileFail -= HandleCompileFail;
            BrainManager.Instance.OnUploadProgress -= HandleUploadProgress;
            BrainManager.Instance.OnUploadComplete -= HandleUploadComplete;
        }
    }

	
	void SetupStatusSection()
	{
		if(allowBrainSelect)
		{
			// On iPhone, the icons shrink to 0.6 and move up to y = -45 to leave room for the
			// brain button.
			connectedIcon.transform.localScale = Vector3.one*0.6f;
			connectingIcon.transform.localScale = Vector3.one*0.6f;	
			
			connectedIcon.transform.localPosition = new Vector3(170,-45,0);
			connectingIcon.transform.localPosition = new Vector3(170,-45,0);
			statusDebug.transform.localPosition = new Vector3(170,-115,-1.0f);
			
			brainButtonLabel.text = "SELECT BRAIN";
			brainButton.gameObject.SetActive(true);
		}
		else
		{
			connectedIcon.transform.localScale = Vector3.one*1.0f;
			connectingIcon.transform.localScale = Vector3.one*1.0f;	
			
			connectedIcon.transform.localPosition = new Vector3(170,-113,0);
			connectingIcon.transform.localPosition = new Vector3(170,-113,0);
			brainButton.gameObject.SetActive(false);
		}
	}

    private void AdjustForResolution ()
    {
        // Adjust background.
        background.localPosition = new Vector2(-UICamera.ScreenExtents.width / 2, background.localPosition.y);

        // Messages take the width left by the three fixed columns, each with a gap of 2. Example:
        // width 1024 and columns 200, 150, 120 give 1024 - 202 - 152 - 122 = 548.
        float messagesWidth = UICamera.ScreenExtents.width;
        messagesWidth -= connectionColumn.dimensions.x + 2;
        messagesWidth -= sensorsColumn.dimensions.x + 2;
        messagesWidth -= downloadColumn.dimensions.x + 2;

        // Adjust messages width.
        messagesCollider.size = new Vector3(messagesWidth, messagesCollider.size.y, messagesCollider.size.z);
        messagesCollider.center = new Vector3(messagesWidth / 2, messagesCollider.center.y, messagesCollider.center.z);
        // Continuing the example: wrap width 508, scrollbar at x = 528, title centred at x = 274.
        messagesText.wordWrapWidth = (int) messagesWidth - 40;
        messagesBG.dimensions = new Vector2(messagesWidth, messagesBG.dimensions.y);
        messagesTopMask.size = new Vector2(messagesWidth, messagesTopMask.size.y);
        messagesTopMask.Build();
        messagesBottomMask.size = new Vector2(messagesWidth, messagesBottomMask.size.y);
        messagesBottomMask.Build();
        scrollbar.localPosition = new Vector3(messagesWidth - 20, scrollbar.localPosition.y, scrollbar.localPosition.z);
        Vector3 messagesHeaderPosition = messagesColumnTitle.localPosition;
        messagesHeaderPosition.x = messagesWidth / 2;
        messagesColumnTitle.localPosition = messagesHeaderPosition;

        // Adjust sections.
        sensorsColumn.transform.localPosition = new Vector3(messagesColumn.transform.localPosition.x + messagesWidth + 2, sensorsColumn.transform.localPosition.y, sensorsColumn.transform.localPosition.z);
        downloadColumn.transform.localPosition = new Vector3(sensorsColumn.transform.localPosition.x + sensorsColumn.dimensions.x + 2, downloadColumn.transform.localPosition.y, downloadColumn.transform.localPosition.z);
    }

    void HandleCompileButton ()
    {
        // A non-null message blocks compiling and is shown as-is; null means the program may
        // compile.
        string preCompileCheckMessage = titleManager.PreCompileCheck();

        if (preCompileCheckMessage != null)
        {
            string[] buttonNames = { "Continue-Continue" };
            ULSUIManager.ShowDialog(preCompileCheckMessage, buttonNames, false);
        }
		else
		{
			compilingCode = titleManager.GenerateCode();
            // The code is generated before the coroutine starts, so the compile uses it as it was
            // at the click.
            StartCoroutine(CompileOnline());
		}
    }
	
	IEnumerator CompileOnline()
	{
        uploadState = UploadState.Compiling;
		// Waits for the internet check to finish before reading ULSUIManager.isOnline.
		yield return ULSUIManager.ULSManager.StartCoroutine(ULSUIManager.ULSManager.CheckInternet(true, BrainManager.serverURL));
		if(ULSUIManager.isOnline)
		{
			BrainManager.Instance.CompileSketch(compilingCode, false);
		}
		else
		{
			// Offline with an earlier hex: the user is asked whether to resend it. The state stays
			// Compiling until HandleSendDialog answers.
			if(compiledHex != null)
			{	
				string[] buttonNames = { "No-No", "Yes-Yes" };
			    ULSUIManager.ShowDialog("Online compiling is not available. Would you like to send the last compiled version?", buttonNames, false);
				// Subscribed after showing the dialog; HandleSendDialog unsubscribes itself.
				ULSUIManager.OnDialogButtonCallback += HandleSendDialog;
			}
			else
			{
				uploadState = UploadState.Connected;
			    string[] buttonNames = { "Continue-Continue" };
			    ULSUIManager.ShowDialog("Online compiling is not available.", buttonNames, false);
			}
		}
	}

    void HandleCompileDialog (string buttonName)
    {
        // Unsubscribes first, so a later dialog does not reach this handler.
        ULSUIManager.OnDialogButtonCallback -= HandleCompileDialog;
        switch (buttonName)
        {
        case "Locally":
            BrainManager.Instance.CompileSketch(compilingCode, true);
            break;
        case "Online":
            StartCoroutine(CompileOnline());
            break;
        }
    }

	void HandleSendDialog (string buttonName)
	{
		// Removed first, so this handler answers only the dialog it was added for. Any name other
		// than Yes or No leaves the state unchanged.
		ULSUIManager.OnDialogButtonCallback -= HandleSendDialog;
		switch(buttonName)
		{
			case "Yes":
				// Hands the stored hex back to BrainManager before uploading, mirroring
				// HandleCompileSuccess and UploadHex.
				BrainManager.Instance.compiledHex = compiledHex;
				uploadState = UploadState.Uploading;
				progressBar.percent = 0;
				BrainManager.Instance.UploadHex();
			break;
			case "No":
				uploadState = UploadState.Connected;
			break;	
		}
	}

    void HandleStopButton()
    {
        BrainManager.Instance.StopProgram();
    }

    void HandleStartButton()
    {
        BrainManager.Instance.StartProgram();
    }
	
	void HandleConnectButton()
	{
		// Does nothing in debug mode. Otherwise it shows Connected only when ReconnectBrain
		// returns true.
		if(!debugMode)
		{
			if (BrainManager.Instance.ReconnectBrain(false, false))
			{
				uploadState = UploadState.Connected;
			}
		}
	}
	
	void HandleBrainButton()
	{
		if (allowBrainSelect)
		{
		    // On iPhone, reconnects and then opens the device chooser; elsewhere it reconnects
		    // with the first flag true and shows Connected regardless of the result.
		    BrainManager.Instance.ReconnectBrain(false, false);
		    ShowSelectBrainDialog(true);
		}
		else if (!debugMode)
		{
		    BrainManager.Instance.ReconnectBrain(true, false);
		    uploadState = UploadState.Connected;
		}
	}
	
    void HandleBrainMessage (string message)
    {
        Debug.Log("MESSAGE: " + message);
		statusMessage.AddStatusText(message);
    }

    void HandleCompileSuccess ()
    {
        // Keeps the hex for offline resends and stores it with the source under the save panel's
        // current name before uploading.
        compiledHex = BrainManager.Instance.compiledHex;
		titleManager.SaveCompiled(titleManager.saveView.saveName, compilingCode, BrainManager.Instance.compiledHex);
		
        uploadState = UploadState.Uploading;
		progressBar.percent = 0;
		
		BrainManager.Instance.UploadHex();
    }
	
	/// <summary>
	/// Lets other code upload a given hex through the same path as a successful compile.
	/// </summary>
	public void UploadHex (string hex)
	{
		BrainManager.Instance.compiledHex = hex;
		uploadState = UploadState.Uploading;
		progressBar.percent = 0;
		BrainManager.Instance.UploadHex();
	}
	
	void HandleCompileFail (string message)
	{
		uploadState = UploadState.Connected;
        string[] buttonNames = { "Continue-Continue" };
        ULSUIManager.ShowDialog("There was an error compiling the program.", buttonNames, false);
    }

	void HandleUploadProgress ()
	{
		// Polled from BrainManager on each progress event rather than passed in.
		progressBar.percent = BrainManager.Instance.GetUploadProgress();
	}
	
	void HandleUploadComplete ()
	{
		progressBar.percent = 1;
		uploadState = UploadState.Connected;
		// After an upload, the current sensor types are pushed with the second flag false; the
		// periodic push in Update passes true.
		BrainManager.Instance.UpdateCortexSensorTypes(CodeGenerator.GetSensorTypes(debugMode), false);
	}

	// Update is called once per frame
	void Update ()
	{
        AdjustForResolution();

		if (BrainManager.Instance.programIsRunning)
        {
            if (titleManager != null)
            {
                // The side menu hides while a program runs and returns when it stops, rechecked
                // every frame.
                titleManager.HideSideMenu();
            }
        }
        else
        {
            if (titleManager != null)
            {
                titleManager.ShowSideMenu();
            }
        }

        runBar.gameObject.SetActive(BrainManager.Instance.programIsRunning);
        stopButton.gameObject.SetActive(BrainManager.Instance.programIsRunning);
        startButton.gameObject.SetActive(!BrainManager.Instance.programIsRunning);
		
		// Update brain values and corresponding text meshes.
        for (int i = 0, l = sensorFields.Length; i < l; i++)
        {
            SensorType t = BrainManager.Instance.brainSensorTypes[i];
            sensorFields[i].valueTextMesh.text = t == SensorType.None ? "----" : BrainManager.Instance.GetSensorValue(i).ToString();
            switch (t)
            {
            case SensorType.Ultrasonic:
                sensorFields[i].labelTextMesh.text = i + "-US";
                break;
            case SensorType.LED:
                sensorFields[i].labelTextMesh.text = i + "-LED";
                break;
            default:
                sensorFields[i].labelTextMesh.text = i + string.Empty;
                break;
            }
        }
		
		// Update Debug Text Mesh.
		Stk500Helpers.ProtocolState state = BrainManager.Instance.GetBridgeState();
		string bridgeState = BrainManager.Instance.GetFriendlyBridgeState();
		statusDebug.text = bridgeState;
		// The icon is chosen by the friendly text; any text not listed falls back to the gears
		// icon.
		switch(bridgeState)
		{
			case "Writing To Brain":
				statusIcon.SetSprite("IconArrow");
				break;
			case "Connected To Brain":
				statusIcon.SetSprite("IconCheck");
				break;
			case "Brain Not Found":
				statusIcon.SetSprite("IconExclamation");
				break;
			case "Preparing For Upload":
				statusIcon.SetSprite("IconQuestion");
				break;
			case "Searching For Brain":
				statusIcon.SetSprite("IconGears");
				break;
			default:
				statusIcon.SetSprite("IconGears");
				break;
		}
		
		// Only during an upload do the four error states abort: the state returns to Connected, so
		// the dialog is shown once per failure.
		if(_state == UploadState.Uploading)
		{
			if(state == Stk500Helpers.ProtocolState.ERROR_CONNECT || 
				state == Stk500Helpers.ProtocolState.ERROR_PARSE_HEX || 
				state == Stk500Helpers.ProtocolState.ERROR_READ || 
				state == Stk500Helpers.ProtocolState.ERROR_WRITE)
			{
				uploadState = UploadState.Connected;
				BrainManager.Instance.ReconnectBrain(false, false);
			    string[] buttonNames = { "Continue-Continue" };
			    ULSUIManager.ShowDialog("Upload failed. Please try again.", buttonNames, false);
			}
		}
		
		// The check comes before the increment, so the first push waits until more than 1 s has
		// accumulated.
		if(timeSinceTypesUpdate > typesUpdateRate)
		{
			timeSinceTypesUpdate = 0;
			// Update Types
			
			if(titleManager != null)
			{
				titleManager.GenerateCode();
			}
			BrainManager.Instance.UpdateCortexSensorTypes(CodeGenerator.GetSensorTypes(debugMode), true);	
		}
		
		timeSinceTypesUpdate += Time.deltaTime;
		
		if(allowBrainSelect)
		{
			if(BrainManager.Instance.selectedBLEDeviceName != null && BrainManager.Instance.selectedBLEDeviceName.Length > 0)
			{
				// Shows "name : id", truncated to a width of 280; without a selected name it shows
				// the prompt.
				brainButtonLabel.text = TextUtils.TruncateStringToFitWidth(brainButtonLabel, BrainManager.Instance.selectedBLEDeviceName + " : " + BrainManager.Instance.selectedBLEDeviceID, 280, string.Empty);
			}
			else
			{
				brainButtonLabel.text = "SELECT BRAIN";
			}
		}
	}
	
	void AdjustState()
	{	
		for(int i = 0, l = uploadStates.Length; i < l; i++)
		{
			// Exactly one object is active, the one whose index equals the state: Uploading, the
			// fourth value, shows uploadStates[3].
			uploadStates[i].SetActive(i == (int)_state);
		}
	}
	
    void ShowSelectBrainDialog (bool animate)
    {
        // Reset refreshes the device list before the dialog appears.
        selectBrainDialog.Reset();

        selectBrainDialog.gameObject.SetActive(true);
        // Starts from the hidden pose with a clear blocker, so each opening animates from the same
        // point.
        selectBrainDialog.transform.localPosition = selectBrainDialogHidePosition;
        blocker.color = Color.clear;
        blocker.gameObject.SetActive(true);

        if (animate)
        {
            HOTween.To(selectBrainDialog.transform, 0.5f, new TweenParms().Prop("localPosition", selectBrainDialogShowPosition).Ease(EaseType.EaseOutBack).OnComplete(ShowSelectBrainDialogComplete) );
            HOTween.To(blocker, 0.5f, new TweenParms().Prop("color", blockerColor).Ease(EaseType.EaseOutQuad) );
        }
        else
        {
            // Without animation, the completion step sets the final pose directly.
            ShowSelectBrainDialogComplete();
        }
    }

    void ShowSelectBrainDialogComplete ()
    {
        // Snaps the final values in case the tweens did not land exactly.
        selectBrainDialog.transform.localPosition = selectBrainDialogShowPosition;
        blocker.color = blockerColor;
    }

    public void HideSelectBrainDialog (bool animate)
    {
        if (animate)
        {
            HOTween.To(selectBrainDialog.transform, 0.5f, new TweenParms().Prop("localPosition", selectBrainDialogHidePosition).Ease(EaseType.EaseInBack).OnComplete(HideSelectBrainDialogComplete) );
            HOTween.To(blocker, 0.5f, new TweenParms().Prop("color", Color.clear).Ease(EaseType.EaseInQuad) );
        }
        else
        {
            HideSelectBrainDialogComplete();
        }
    }

    void HideSelectBrainDialogComplete ()
    {
        selectBrainDialog.transform.localPosition = selectBrainDialogHidePosition;
        selectBrainDialog.gameObject.SetActive(false);
        // The list is refreshed again on close, so it is current the next time.
        selectBrainDialog.Reset();

        blocker.color = Color.clear;
        blocker.gameObject.SetActive(false);
    }

    void HandleSelectBrainDialog (tk2dUIItem item)
	{
        if (item == selectBrainDialog.yesButton)
        {
            string bleID = (string)selectBrainDialog.brainDropdown.selectedData.value;
		
		    // An empty value, such as the "No Brains Found" entry, only closes the dialog.
		    if(bleID != null && bleID.Length > 0)
		    {
			    BrainManager.Instance.SelectBLEDevice(bleID);
			    BrainManager.Instance.ReconnectBrain(true, false);
			    uploadState = UploadState.Connected;
		    }
		
    	    HideSelectBrainDialog(true);
        }

        if (item == selectBrainDialog.noButton)
        {
		    HideSelectBrainDialog(true);
        }
	}
}
