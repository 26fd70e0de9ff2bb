using UnityEngine;

/// <summary>
/// Debug screen: version label, brain connect and disconnect, log copy, default upload, and the dev
/// compiler toggle.
/// </summary>
public class CortexUIManager : MonoBehaviour {

    public string version;
    public tk2dTextMesh versionText;
    public tk2dUIItem cortexButton;

	public TextAsset hexDefault;
	public StatusTray statusTray;

	public OptionButton devCompilerButton;
	MainController mainController;


	void Start () {
		mainController = FindObjectOfType(typeof(MainController)) as MainController;

        versionText.text = "v " + version;

		OptionData data = new OptionData();
		data.label = "Use Dev Compiler";
		data.value = "Use Dev Compiler";
		devCompilerButton.Setup (data, ColorSet.Blue);
		devCompilerButton.selected = BrainManager.useDevCompiler;
    }

    void OnEnable () {
		cortexButton.OnClick += HandleCortexButton;
		devCompilerButton.OnChangeCallback += HandleDevCompilerChange;
		
		// Subscribes to every tk2dUIItem in the scene and dispatches on object name below;
		// OnDisable removes these with a fresh scan, so items created in between stay subscribed,
		// and an item missed by that scan is let go here before it is subscribed again.
		tk2dUIItem[] items = FindObjectsOfType<tk2dUIItem>();
		foreach (tk2dUIItem currItem in items) {
			currItem.OnClickUIItem -= HandleOnClickUIItem;
			currItem.OnClickUIItem += HandleOnClickUIItem;
		}
	}
	
	void OnDisable () {
		cortexButton.OnClick -= HandleCortexButton;
		devCompilerButton.OnChangeCallback -= HandleDevCompilerChange;
		
		tk2dUIItem[] items = FindObjectsOfType<tk2dUIItem>();
		foreach (tk2dUIItem currItem in items) {
			currItem.OnClickUIItem -= HandleOnClickUIItem;
		}
	}

	void HandleCortexButton () {		
		mainController.FadeOutToScene("Title", 0);
	}

	void HandleDevCompilerChange (OptionButton optionButton) {
		BrainManager.useDevCompiler = devCompilerButton.selected;
	}

	void HandleOnClickUIItem (tk2dUIItem obj)
	{
		// These cases must match GameObject names exactly; renaming one in the scene silently
		// disables its action.
		switch (obj.transform.name)
		{
		case "Connect":
			BrainManager.Instance.ReconnectBrain(false, true);
			break;
		case "Disconnect":
			BrainManager.Instance.DisconnectBrain();
			break;
		case "Copy Log":
			statusTray.statusMessage.CopyToClipboard ();
			break;
		case "Upload Default":
			statusTray.statusMessage.AddStatusText("Upload Default Program");
			statusTray.UploadHex(hexDefault.text);
			break;
		case "Load Debug":
			// Destroys every scene object except the three names below before loading "Demo", so
			// anything else needed there must be created by that scene.
			GameObject[] objects = FindObjectsOfType<GameObject>();
			foreach(GameObject currObject in objects)
			{
				switch (currObject.name)
				{
				case "ApplicationExample":
				case "BrainBridgeController":
				case "Main Camera":
					// ignore
					break;
				default:
					// destroy these objects on start screen scene load
					GameObject.Destroy(currObject);
					break;
				}
			}
			
			Application.LoadLevel("Demo");
			
			break;
		}
	}
}
