/*
 * Shows a user directory as a draggable tile. Setup titles and colours it from a settings JSON
 * file in that directory, writing a default file if none exists. While dragging, Update eases the
 * drag transform toward the pointer and flips the manager's trash can between open and closed by
 * distance. On release, StopDragging either asks for confirmation through the can's yes and no
 * buttons or snaps the tile back. HandleTrashDialog then deletes the user or restores the tile,
 * and unblocks the manager.
 */
using System;
using System.IO;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SimpleJSON;
using UnityEngine;
using Random = UnityEngine.Random;

public class UserItem : tk2dUIItem {

    public tk2dTextMesh titleTextMesh;
    public tk2dBaseSprite backSprite;
    public tk2dBaseSprite backDownSprite;
    public tk2dBaseSprite iconSprite;
    public Transform drag;
    public tk2dBaseSprite outline;

    /// <summary>
    /// These colours are captured in Start; the drag methods use them as tween targets.
    /// </summary>
    private Color outlineColor;
    private Color titleColor;
    private Color titleColorFaded;

    [HideInInspector]
    public DirectoryInfo userDirectoryInfo;

    private string overrideTitle;
    private TitleUIManager manager;
    private bool dragging;

    /* GAMEOBKECT */

    private void Start() {
		if (outline != null) {
			outlineColor = outline.color;
			outline.color = Color.clear;
		}
        titleColor = titleTextMesh.color;
        titleColorFaded = titleColor;
        // The faded title keeps a quarter of the opacity, e.g. alpha 1 becomes 0.25.
        titleColorFaded.a *= 0.25f;
        // Looked up once; every drag method goes through this manager, so Start must run before
        // any dragging.
        manager = FindObjectOfType<TitleUIManager>();
    }

    /* PUBLIC */

    public void Setup(DirectoryInfo directoryInfo, string title = null) {
        userDirectoryInfo = directoryInfo;
        overrideTitle = title;

        // Without a title override the directory name is used, so a null directory is usable only
        // together with a title.
        titleTextMesh.text = overrideTitle != null ? overrideTitle : userDirectoryInfo.Name;

        if (directoryInfo != null) { 
            string settingsPath = directoryInfo.FullName + "/.user_settings.json";
            // A missing file is created with the directory name and Blue, so a new user is read
            // back below with Blue colours.
            if (!File.Exists(settingsPath)) {
                JSONClass defaultSettings = new JSONClass();
                defaultSettings["name"] = directoryInfo.Name;
                defaultSettings["color"] = "Blue";
                File.WriteAllText(settingsPath, defaultSettings.ToString(String.Empty));
            }

            string color = null;
            if (File.Exists(settingsPath)) {
                string settingsString = File.ReadAllText(settingsPath);
                JSONNode settings = JSON.Parse(settingsString);
                color = settings["color"];
            }

            if (color != null) {
                // The back sprite takes the Medium shade and the icon the Dark shade of the named
                // set; any other name falls back to Orange.
                switch (color) {
                    case "Orange":
                        backSprite.color = Colors.GetColor(ColorSet.Orange, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Orange, ColorShade.Dark);
                        break;
                    case "Red":
                        backSprite.color = Colors.GetColor(ColorSet.Red, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Red, ColorShade.Dark);
                        break;
                    case "Blue":
                        backSprite.color = Colors.GetColor(ColorSet.Blue, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Blue, ColorShade.Dark);
                        break;
                    case "Green":
                        backSprite.color = Colors.GetColor(ColorSet.Green, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Green, ColorShade.Dark);
                        break;
                    case "Pink":
                        backSprite.color = Colors.GetColor(ColorSet.Pink, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Pink, ColorShade.Dark);
                        break;
                    default:
                        backSprite.color = Colors.GetColor(ColorSet.Orange, ColorShade.Medium);
                        iconSprite.color = Colors.GetColor(ColorSet.Orange, ColorShade.Dark);
                        break;
                }
                float darken = 0.95f;
                // Each channel is scaled by 0.95, e.g. red 0.8 becomes 0.76, and alpha comes out
                // as 1.
                backDownSprite.color = new Color(backSprite.color.r * darken, backSprite.color.g * darken, backSprite.color.b * darken);
            }
        }
    }

    /* DRAGGING */

    private void Update() {
        if (dragging) {
            var worldPos = (Vector3)manager.currUIMove;
            worldPos.z = 1;
            // Each frame the tile covers a quarter of the remaining distance, so it trails the
            // pointer, and the speed depends on the frame rate.
            drag.transform.position = Vector3.Lerp(drag.transform.position, worldPos, 0.25f);
            
            // ShowState runs every frame, and its HideDialog call is guarded so it does not
            // restart tweens.
            if (Vector2.Distance(manager.currWindowMove, manager.trashCan.transform.position) < TrashCan.proximityThreshold) {
                manager.trashCan.ShowState(TrashCanState.Open);
            }
            else {
                manager.trashCan.ShowState(TrashCanState.Closed);
            }
        }
    }

    public void StartDragging() {
        manager.trashCan.Show();
        
        dragging = true;
		if (outline != null) {
	        HOTween.To(outline, 0.25f, new TweenParms().Prop("color", outlineColor).Ease(EaseType.EaseOutQuad));
		}
        HOTween.To(titleTextMesh, 0.25f, new TweenParms().Prop("color", titleColorFaded).Ease(EaseType.EaseOutQuad));
        // The dragged tile shrinks to a quarter of its size.
        HOTween.To(drag, 0.25f, new TweenParms().Prop("localScale", Vector3.one * 0.25f).Ease(EaseType.EaseOutBack));
    }

    public void StopDragging() {
        dragging = false;

        // This is the same proximity test as in Update, so the can shown as open at release is the
        // one that asks to confirm.
        if (Vector2.Distance(manager.currWindowMove, manager.trashCan.transform.position) < TrashCan.proximityThreshold) {
            // Both handlers are added on each drop and removed together on the first click, so one
            // answer handles one drop.
            manager.trashCan.yesButton.OnClickUIItem += HandleTrashDialog;
            manager.trashCan.noButton.OnClickUIItem += HandleTrashDialog;

            manager.trashCan.ShowState(TrashCanState.Confirm);
            // The block stays until UnBlock in HandleTrashDialog.
            manager.Block(true);
        }
        else {
            SnapBack();
        }
    }

    private void SnapBack() {
        manager.trashCan.Hide();
		if (outline != null) {
	        HOTween.To(outline, 0.25f, new TweenParms().Prop("color", Color.clear).Ease(EaseType.EaseOutQuad));
		}
        HOTween.To(titleTextMesh, 0.25f, new TweenParms().Prop("color", titleColor).Ease(EaseType.EaseOutQuad));
        // This returns the tile to its slot at full size.
        HOTween.To(drag, 0.25f, new TweenParms().Prop("localScale", Vector3.one).Prop("localPosition", Vector3.zero).Ease(EaseType.EaseOutQuad));
    }

    private void HandleTrashDialog(tk2dUIItem button) {
        manager.trashCan.yesButton.OnClickUIItem -= HandleTrashDialog;
        manager.trashCan.noButton.OnClickUIItem -= HandleTrashDialog;

        if (button == manager.trashCan.yesButton) {
            manager.usersBrowser.DeleteUser(userDirectoryInfo);
        }
        else {
            SnapBack();
        }

        // SnapBack may already have called Hide; the hiding flag makes this second call start
        // nothing new.
        manager.trashCan.Hide();
        manager.UnBlock(true);
    }
}
