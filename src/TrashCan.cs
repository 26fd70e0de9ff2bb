/*
 * Runs a trash-can drop target with three child state objects (closed, open, confirm) and a
 * confirmation dialog. ShowState activates the object matching the requested state and animates
 * the dialog in only for the confirm state. Show and Hide pop all three state objects in or out
 * with 0.25 s HOTween scale tweens. The hiding and hidingDialog flags keep repeated calls from
 * stacking tweens, and they let a later Show or ShowDialog stop a hide that is still running.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class TrashCan : MonoBehaviour {

	/* PUBLIC */

	public GameObject closedState;
	public GameObject openState;
	public GameObject confirmState;
	public Transform dialog;
	public tk2dUIItem yesButton;
	public tk2dUIItem noButton;
	/// <summary>
	/// Static, so one value is shared by every trash can; callers compare it against distances to
	/// the can's position.
	/// </summary>
	public static float proximityThreshold = 75;

	/* PRIVATE */
	
	private bool hiding;
	private bool hidingDialog;

	/* GAMEOBJECT */

	private void Awake() {
		// Starting inactive at zero scale means the Closed state below starts no dialog tween, and
		// the first ShowDialog grows from nothing.
		dialog.gameObject.SetActive(false);
		dialog.localScale = Vector3.zero;
		ShowState(TrashCanState.Closed);
	}
	
	/* PUBLIC - SEQUENCE */
	
	public void Show() {
		// Forcing Closed first also starts hiding any dialog left open.
		ShowState(TrashCanState.Closed);
		
		// Only scale up from zero when coming back from hidden or hiding, so calling Show again
		// while visible does not restart the pop-in; a hide still running is stopped first.
		if (!gameObject.activeSelf || hiding) {
			hiding = false;
			HOTween.Kill(closedState.transform);
			HOTween.Kill(openState.transform);
			HOTween.Kill(confirmState.transform);
			closedState.transform.localScale = Vector3.zero;
			openState.transform.localScale = Vector3.zero;
			confirmState.transform.localScale = Vector3.zero;
			
			HOTween.To(closedState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
			HOTween.To(openState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
			HOTween.To(confirmState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
		}
		
		// When the object is already active this changes nothing; otherwise it turns visible with
		// its parts already at zero scale.
		gameObject.SetActive(true);
	}
	
	public void Hide() {
		ShowState(TrashCanState.Closed);
		
		// Repeated Hide calls, such as those from SnapBack and HandleTrashDialog, start the shrink
		// only once.
		if (!hiding) {
			hiding = true;
			
			HOTween.To(closedState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero));
			HOTween.To(openState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero));
			// All three tweens share one duration, so one completion callback on the last one is
			// enough to deactivate the whole object.
			HOTween.To(confirmState.transform, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).OnComplete(HideComplete));
		}
	}
	
	private void HideComplete() {
		hiding = false;
		gameObject.SetActive(false);
	}
	
	/* PUBLIC - STATES */

	public void ShowState(TrashCanState state) {
		closedState.SetActive(state == TrashCanState.Closed);
		openState.SetActive(state == TrashCanState.Open);
		confirmState.SetActive(state == TrashCanState.Confirm);
		
		if (state == TrashCanState.Confirm) {
			ShowDialog();
		}
		else {
			HideDialog();
		}
	}
	
	private void ShowDialog() {
		// A hide still running is stopped, so its completion cannot close the dialog shown now.
		HOTween.Kill(dialog);
		hidingDialog = false;
		dialog.gameObject.SetActive(true);
		dialog.localScale = Vector3.zero;
		HOTween.To(dialog, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one));
	}
	
	private void HideDialog() {
		// An inactive dialog, or one already shrinking, is left alone, so calling this each frame
		// does not restart the tween.
		if (dialog.gameObject.activeSelf && !hidingDialog) {
			hidingDialog = true;
			HOTween.To(dialog, 0.25f, new TweenParms().AutoKill(true).Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).OnComplete(HideDialogComplete));
		}
	}
	
	private void HideDialogComplete() {
		hidingDialog = false;
		dialog.gameObject.SetActive(false);
	}
}
