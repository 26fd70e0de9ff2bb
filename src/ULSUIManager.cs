using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// The Title scene's message dialog and internet check. Each dialog button is given as
/// "Label-Name": the label is shown, and clicking the button closes the dialog and raises
/// OnDialogButtonCallback once with the name. A dialog asked for while another shows waits for it
/// to close. While a dialog shows, ULSInput (and so the rest of the UI) reports no input, and the
/// dialog reads the mouse itself.
/// </summary>
public class ULSUIManager : MonoBehaviour
{
	public delegate void DialogButtonCallback(string buttonName);
	public static event DialogButtonCallback OnDialogButtonCallback;

	public static ULSUIManager ULSManager;

	/// <summary>
	/// Result of the last CheckInternet.
	/// </summary>
	public static bool isOnline = false;

	public Camera uiCamera;
	public Transform dialog;
	public tk2dTextMesh messageText;
	/// <summary>
	/// Buttons are copies of this prefab, laid out in a row under buttonHolder. It needs a
	/// BoxCollider to be clicked, and the label goes into its text mesh.
	/// </summary>
	public GameObject buttonPrefab;
	public Transform buttonHolder;
	public float buttonSpacing = 240f;

	private class DialogRequest
	{
		public string message;
		public string[] buttons;
		public bool animate;
	}

	private Queue<DialogRequest> pendingDialogs = new Queue<DialogRequest>();
	private List<GameObject> dialogButtons = new List<GameObject>();
	private bool showing = false;

	void Awake()
	{
		ULSManager = this;
		dialog.gameObject.SetActive(false);
	}

	public static void ShowDialog(string message, string[] buttons, bool animate = true)
	{
		DialogRequest request = new DialogRequest();
		request.message = message;
		request.buttons = buttons;
		request.animate = animate;

		ULSManager.pendingDialogs.Enqueue(request);
		if (!ULSManager.showing)
		{
			ULSManager.OpenNext();
		}
	}

	private void OpenNext()
	{
		DialogRequest request = pendingDialogs.Dequeue();
		showing = true;
		ULSInput.CaptureInputs = true;

		dialog.gameObject.SetActive(true);
		messageText.text = request.message;

		for (int i = 0; i < request.buttons.Length; i++)
		{
			// The name is what follows the last '-', so a label may itself contain one.
			string button = request.buttons[i];
			int split = button.LastIndexOf('-');

			GameObject buttonObject = Instantiate(buttonPrefab) as GameObject;
			buttonObject.name = button.Substring(split + 1);
			buttonObject.GetComponentInChildren<tk2dTextMesh>().text = split >= 0 ? button.Substring(0, split) : button;
			buttonObject.transform.parent = buttonHolder;
			// Centered row, e.g. two buttons 240 apart sit at -120 and 120.
			buttonObject.transform.localPosition = new Vector3((i - (request.buttons.Length - 1) / 2f) * buttonSpacing, 0f, 0f);
			dialogButtons.Add(buttonObject);
		}

		if (request.animate)
		{
			dialog.localScale = Vector3.zero;
			HOTween.To(dialog, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
		}
		else
		{
			dialog.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Reads Input, not ULSInput, which is captured while the dialog shows. A click counts on
	/// release, on the nearest dialog button under the pointer.
	/// </summary>
	void Update()
	{
		if (!showing || !Input.GetMouseButtonUp(0))
		{
			return;
		}

		Vector3 position = uiCamera.ScreenToWorldPoint(Input.mousePosition);
		Ray ray = new Ray(position + uiCamera.transform.forward * uiCamera.nearClipPlane, uiCamera.transform.forward);
		RaycastHit[] hits = Physics.RaycastAll(ray);
		System.Array.Sort(hits, new RaycastSorter());

		foreach (RaycastHit hit in hits)
		{
			if (dialogButtons.Contains(hit.transform.gameObject))
			{
				Close(hit.transform.name);
				return;
			}
		}
	}

	/// <summary>
	/// Closes before raising the callback, so a handler may show a new dialog; one still waiting
	/// opens after the handlers ran.
	/// </summary>
	private void Close(string buttonName)
	{
		foreach (GameObject button in dialogButtons)
		{
			Destroy(button);
		}
		dialogButtons.Clear();
		HOTween.Kill(dialog);
		dialog.gameObject.SetActive(false);
		showing = false;
		ULSInput.CaptureInputs = false;

		if (OnDialogButtonCallback != null)
		{
			OnDialogButtonCallback(buttonName);
		}

		if (!showing && pendingDialogs.Count > 0)
		{
			OpenNext();
		}
	}

	/// <summary>
	/// Sets isOnline by requesting url. With recheck false a known online state is kept without a
	/// new request.
	/// </summary>
	public IEnumerator CheckInternet(bool recheck, string url)
	{
		if (isOnline && !recheck)
		{
			yield break;
		}
		WWW www = new WWW(url);
		yield return www;
		isOnline = string.IsNullOrEmpty(www.error);
	}
}
