/*
 * Drives one tile in a project library list. Setup labels it with a directory name or an override
 * title. If the directory holds an image.png, a coroutine loads it in place of the icon. Dragging
 * shrinks the tile's drag child, fades the title and shows the trash can of the TitleUIManager
 * found in Start; Update then makes the tile follow the pointer and opens or closes the can by
 * distance. Releasing near the can opens a yes/no confirmation that deletes the project or snaps
 * the tile back; released anywhere else, the tile snaps back at once.
 */
using UnityEngine;
using Holoville.HOTween;
using System.IO;
using System.Collections;

public class LibraryItem : tk2dUIItem
{
	public tk2dTextMesh titleTextMesh;
	public tk2dBaseSprite backSprite;
	public tk2dBaseSprite backDownSprite;
	public tk2dBaseSprite iconSprite;

	public Transform drag;
	public tk2dBaseSprite outline;

	/// <summary>
	/// The authored outline colour, cached in Start so the outline can be hidden and faded back in
	/// while dragging.
	/// </summary>
	private Color outlineColor;
	private Color titleColor;
	private Color titleColorFaded;

	[HideInInspector]
	public DirectoryInfo projectDirectoryInfo;

	private string overrideTitle;

	[HideInInspector]
	public bool setupComplete = false;

	public bool allowDelete;

	private TitleUIManager manager;
	private bool dragging;

	void Start()
	{
		if (outline != null)
		{
            outlineColor = outline.color;
            outline.color = Color.clear;
        }

		titleColor = titleTextMesh.color;
		titleColorFaded = titleColor;
		// The faded title keeps its RGB at a quarter of the alpha, so alpha 1 becomes 0.25.
		titleColorFaded.a *= 0.25f;

		// Update and all the drag methods dereference manager, so a TitleUIManager must exist when
		// Start runs.
		manager = FindObjectOfType<TitleUIManager>();
	}

	public void Setup(DirectoryInfo directoryInfo, string title = null)
	{
		projectDirectoryInfo = directoryInfo;
		overrideTitle = title;

        titleTextMesh.text = (overrideTitle != null) ? overrideTitle : projectDirectoryInfo.Name;
        titleTextMesh.maxChars = 20;

		StartCoroutine(LoadImage());
	}

	IEnumerator LoadImage()
	{
		string path = projectDirectoryInfo.FullName;
		// Platforms not listed leave path as the directory itself, which File.Exists reports as
		// false, so those tiles keep their icon.
		switch(Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				path += "/image.png";
				break;
			case RuntimePlatform.WindowsPlayer:
				path += @"\image.png";
				break;
		}

		Debug.Log("LoadImage: " + path);

		if(File.Exists(path))
		{
			Debug.Log("EXISTS!");

			backSprite.color = Color.white;
			backDownSprite.color = new Color(0.975f, 0.975f, 0.975f);
			iconSprite.gameObject.SetActive(false);

			// The 4x4 size is only a placeholder; LoadImageIntoTexture resizes the texture to the
			// file's dimensions.
			var texture = new Texture2D(4, 4);

			Debug.Log("load1");
			var www = new WWW("file://" + path);
			Debug.Log("load2");

			yield return www;

			Debug.Log("load3");
			www.LoadImageIntoTexture(texture);
			www.Dispose();

			var go = new GameObject("Image");
			go.layer = gameObject.layer;
			go.transform.parent = drag;
			go.transform.localPosition = new Vector3(0, 0, -0.2f);

			var sprite = go.AddComponent<tk2dSprite>();

			var spritetex = go.AddComponent<tk2dSpriteFromTexture>();
			spritetex.texture = texture;
			spritetex.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
			spritetex.spriteCollectionSize.pixelsPerMeter = 1;
			spritetex.ForceBuild();

			// With pixelsPerMeter 1 the sprite is texture.width units wide, so this scale makes
			// every image 500 units wide: a 1000 px image gets scale 0.5.
			sprite.scale = Vector3.one * 500f / texture.width;
		}

		// Reached with or without an image, so setupComplete only means the coroutine has
		// finished.
		setupComplete = true;
	}

	void Update()
	{
		if(dragging)
		{
			Vector3 worldPos = manager.currUIMove;
			worldPos.z = 1;

            // Moving a quarter of the remaining distance each frame gives an eased follow instead
            // of a jump.
            drag.transform.position = Vector3.Lerp(drag.transform.position, worldPos, 0.25f);

            // The distance uses the window-space pointer currWindowMove, while the tile follows
            // the UI-space position currUIMove.
            if(Vector2.Distance(manager.currWindowMove, manager.trashCan.transform.position) < TrashCan.proximityThreshold)
            {
                manager.trashCan.ShowState(TrashCanState.Open);
            }
            else
            {
                manager.trashCan.ShowState(TrashCanState.Closed);
            }
        }
    }

	public void StartDragging()
	{
		manager.trashCan.Show();

		dragging = true;

		if(outline != null)
			HOTween.To(outline, 0.25f, new TweenParms().Prop("color", outlineColor).Ease(EaseType.EaseOutQuad));
        HOTween.To(titleTextMesh, 0.25f, new TweenParms().Prop("color", titleColorFaded).Ease(EaseType.EaseOutQuad));
		HOTween.To(drag, 0.25f, new TweenParms().Prop("localScale", Vector3.one * 0.25f).Ease(EaseType.EaseOutBack));
	}

	public void StopDragging()
	{
		dragging = false;

		if(Vector2.Distance(manager.currWindowMove, manager.trashCan.transform.position) < TrashCan.proximityThreshold)
		{
			// One handler listens on both buttons and tells them apart by the button passed in.
			manager.trashCan.yesButton.OnClickUIItem += HandleTrashDialog;
			manager.trashCan.noButton.OnClickUIItem += HandleTrashDialog;

			manager.trashCan.ShowState(TrashCanState.Confirm);
			// The manager stays blocked until HandleTrashDialog calls UnBlock.
			manager.Block(true);
		}
		else
		{
			SnapBack();
		}
	}

	void SnapBack()
	{
		manager.trashCan.Hide();

        if (outline != null)
            HOTween.To(outline, 0.25f, new TweenParms().Prop("color", Color.clear).Ease(EaseType.EaseOutQuad));
        HOTween.To(titleTextMesh, 0.25f, new TweenParms().Prop("color", titleColor).Ease(EaseType.EaseOutQuad));
        HOTween.To(drag, 0.25f, new TweenParms().Prop("localScale", Vector3.one).Prop("localPosition", Vector3.zero).Ease(EaseType.EaseOutQuad));
	}

	void HandleTrashDialog(tk2dUIItem button)
	{
		// Unsubscribing first keeps handlers from piling up across repeated drags onto the can.
		manager.trashCan.yesButton.OnClickUIItem -= HandleTrashDialog;
		manager.trashCan.noButton.OnClickUIItem -= HandleTrashDialog;

		if(button == manager.trashCan.yesButton)
		{
            manager.libraryBrowser.DeleteProject(projectDirectoryInfo);
		}
		else
		{
			// Only the no answer snaps the tile back; on yes the tile's directory is handed to
			// DeleteProject.
			SnapBack();
		}

		manager.trashCan.Hide();
		manager.UnBlock(true);
	}
}
