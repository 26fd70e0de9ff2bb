/*
 * Lists saved users, each a folder under the persistent data path holding a JSON settings file, as
 * paged 3 × 2 grids of buttons, and lets the player pick, create or delete one. Awake prepares the
 * users folder and moves any other folders into an Old Programs user; RefreshUserList reads and
 * sorts the folders, and ShowPage builds a page and slides it in. Presses and releases from the
 * scroll area and every button go to HandleDown and HandleUp, while Update pans the content with
 * the pointer and tells taps, swipes and long-press drags apart. The animating flag holds input
 * off while a page slides.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using Holoville.HOTween;
using SimpleJSON;
using System.Collections.Generic;

public class UsersBrowser : MonoBehaviour
{
	/// <summary>
	/// Distance in content units the strip must be dragged from where the press began before the
	/// release counts as a page change; see CheckPage.
	/// </summary>
	private float anchorOffset = 400f;
	/// <summary>
	/// Lerp rates per second: while held, the content closes cameraSpeed × deltaTime of the gap to
	/// the pointer each frame (0.4 at 60 fps), and after release it eases toward zero at
	/// snapBackSpeed × deltaTime.
	/// </summary>
	private float cameraSpeed = 25f;
	private float snapBackSpeed = 5f;
	
	private bool didSwipe;
	/// <summary>
	/// World-space pointer position from the main camera, refreshed at the end of Update, so the
	/// pan step and HandleDown read the previous frame's value.
	/// </summary>
	private Vector3 position;
	private bool isDown;
	private bool didChangePage;
	/// <summary>
	/// Horizontal touch delta from the last Moved frame; zeroed whenever there is not exactly one
	/// touch, so mouse input never produces a flick.
	/// </summary>
	private float inertiaDistance;
	/// <summary>
	/// +1 means next page and -1 previous, as set by CheckPage.
	/// </summary>
	private int whichway;
	private Vector2 startPos;			//only used to detect a tap or a drag --- not where the snapback function returns to
	private Vector2 startAnchorPos;		//only used to detect direction and whether the finger drag is enough to change pages or not
	/// <summary>
	/// Content position at press time; the pan offset is applied to it.
	/// </summary>
	private Vector2 mainAnchorPos;
	
	public tk2dUIItem scrollButton;
	public TitleUIManager manager;
	public NewUserDialog newUserDialog;
	public tk2dBaseSprite blocker;

	public tk2dUIItem nextButton;
	public tk2dUIItem prevButton;
	
	public UserItem newUserButtonPrefab;
	public UserItem userButtonPrefab;
	
	public Transform contentHolder;
	
	/// <summary>
	/// At least 1 after RefreshUserList, because the New User button takes a slot on page 0.
	/// </summary>
	private int numPages = 1;
	private DirectoryInfo[] userDirectories;
	private int currentPageIndex = 0;
	/// <summary>
	/// Page shown now, and the page being built or sliding in; a leftover futurePage from an
	/// interrupted ShowPage is destroyed at the start of the next one.
	/// </summary>
	private GameObject currentPage;
	private GameObject futurePage;
	/// <summary>
	/// True while a page slide runs; it blocks paging, dragging and button taps.
	/// </summary>
	private bool animating;
	
	private DirectoryInfo usersDirectory;
	private UserItem newUserButton;
	
	private Vector3 newUserDialogShowPosition;
	private Vector3 newUserDialogHidePosition;
	private Color blockerColor;
	
	/// <summary>
	/// A pressed user button becomes potentialDragItem and is promoted to draggingItem after being
	/// held still for dragCountdown seconds.
	/// </summary>
	private UserItem potentialDragItem;
	private UserItem draggingItem;
	private float dragCountdown;
	
	public void OnEnable()
	{
		scrollButton.OnDownUIItem += HandleDown;
		scrollButton.OnReleaseUIItem +=HandleUp;
		
		nextButton.OnClick += GotoNextPage;
        prevButton.OnClick += GotoPrevPage;
		
		newUserDialog.yesButton.OnClickUIItem += HandleNewUserDialog;
		newUserDialog.noButton.OnClickUIItem += HandleNewUserDialog;
	}
	
	/// <summary>
	/// Unsubscribes the same pairs OnEnable added, plus the per-button handlers ShowPage attached
	/// to the shown page's items.
	/// </summary>
	public void OnDisable()
	{
		scrollButton.OnDownUIItem -= HandleDown;
		scrollButton.OnReleaseUIItem -=HandleUp;
		
		nextButton.OnClick -= GotoNextPage;
        prevButton.OnClick -= GotoPrevPage;
		
		newUserDialog.yesButton.OnClickUIItem -= HandleNewUserDialog;
		newUserDialog.noButton.OnClickUIItem -= HandleNewUserDialog;
		
		if(currentPage != null){
			UserItem[] existingItems = currentPage.transform.GetComponentsInChildren<UserItem>();
			foreach(UserItem item in existingItems)
			{
				item.OnDownUIItem -= HandleDown;
				item.OnReleaseUIItem -= HandleUp;
			}
		}
	}

	/// <summary>
	/// The users folder must exist before CleanupOldPrograms runs, since that method compares
	/// against usersDirectory and moves folders into it.
	/// </summary>
	void Awake()
	{
		string appFolder = Application.persistentDataPath + "/users";
		if(!Directory.Exists(appFolder)){
			Directory.CreateDirectory(appFolder);
		}
		usersDirectory = new DirectoryInfo(appFolder);
		
		CleanupOldPrograms();
		
		// The show position is taken from the dialog's scene placement before Start hides it; the
		// hidden spot is 1000 units below.
		newUserDialogShowPosition = newUserDialog.transform.localPosition;
		newUserDialogHidePosition = newUserDialogShowPosition;
		newUserDialogHidePosition.y -= 1000;
		
		blockerColor = blocker.color;
	}
	
	public void Start()
	{
		// Places the page arrows symmetrically and pushes them out by a quarter of any width
		// beyond 1660: a width of 2060 gives 830 + 100 = 930.
		int spreadX = 830 + Mathf.RoundToInt((manager.UICamera.ScreenExtents.width - 1660f) / 4f);
		
		prevButton.transform.localPosition = new Vector2(-spreadX, prevButton.transform.localPosition.y);
        nextButton.transform.localPosition = new Vector2(spreadX, nextButton.transform.localPosition.y);
		
		// The dialog starts hidden, and AdjustButtons sets arrow visibility before any page is
		// built.
		HideNewUserDialog(false);
		AdjustButtons();
	}
	
	private void ShowNewUserDialog(bool animate)
	{
		// Starts from the hidden spot with a transparent blocker, then both tween to their shown
		// state over 0.5 s; the complete handler snaps to the final values, so the non-animated
		// path only calls it.
		newUserDialog.Reset();
		newUserDialog.gameObject.SetActive(true);
		newUserDialog.transform.localPosition = newUserDialogHidePosition;
		blocker.color = Color.clear;
		blocker.gameObject.SetActive(true);
		
		if(animate){
			HOTween.To(newUserDialog.transform, 0.5f, new TweenParms()
				.Prop("localPosition", newUserDialogShowPosition)
				.Ease(EaseType.EaseOutBack)
				.OnComplete(ShowNewUserDialogComplete)
			);
			
			HOTween.To(blocker, 0.5f, new TweenParms()
				.Prop("color", blockerColor)
				.Ease(EaseType.EaseOutQuad)
			);
		}else{
			ShowNewUserDialogComplete();
		}
	}
	
	private void ShowNewUserDialogComplete()
	{
		newUserDialog.transform.localPosition = newUserDialogShowPosition;
		blocker.color = blockerColor;
	}
	
	private void HideNewUserDialog(bool animate)
	{
		if(animate){
			HOTween.To(newUserDialog.transform, 0.5f, new TweenParms()
				.Prop("localPosition", newUserDialogHidePosition)
				.Ease(EaseType.EaseInBack)
				.OnComplete(HideNewUserDialogComplete)
			);
			
			HOTween.To(blocker, 0.5f, new TweenParms()
				.Prop("color", Color.clear)
				.Ease(EaseType.EaseInQuad)
			);
		}else{
			HideNewUserDialogComplete();
		}
	}
	
	/// <summary>
	/// Deactivating the dialog after the slide is what lets Update's arrow-key paging run again.
	/// </summary>
	private void HideNewUserDialogComplete()
	{
		newUserDialog.transform.localPosition = newUserDialogHidePosition;
		newUserDialog.gameObject.SetActive(false);
		newUserDialog.Reset();
		blocker.color = Color.clear;
		blocker.gameObject.SetActive(false);
	}
	
	private void HandleNewUserDialog(tk2dUIItem item)
	{
		// On failure the dialog stays open and shakes, with CreateNewUser having written the error
		// text; on success CreateNewUser hides it.
		if(item == newUserDialog.yesButton){
			string userName = newUserDialog.nameEntry.textValue;
			string userColor = newUserDialog.colorDropdown.selectedData.value.ToString();
			if(!CreateNewUser(userName, userColor)){
				ShakeNewUserDialog();
			}
		}
		
		if(item == newUserDialog.noButton){
			HideNewUserDialog(true);
		}
	}
	
	private void ShakeNewUserDialog()
	{
		// Jumps 20 units left, then springs back to the shown spot with an elastic ease.
		newUserDialog.transform.localPosition = newUserDialogShowPosition + Vector3.left * 20f;
		HOTween.To(newUserDialog.transform, 0.5f, new TweenParms()
			.Prop("localPosition", newUserDialogShowPosition)
			.Ease(EaseType.EaseOutElastic)
		);
	}
	
	private bool CreateNewUser(string inName, string color)
	{
		
		// Capitalizes only the first character and keeps the rest, so "team" becomes folder
		// "Team"; an empty name is rejected before Substring can run.
		if(inName.Length > 0){
			string name = inName.Substring(0,1).ToUpper() + inName.Substring(1);
			string path = usersDirectory.FullName + "/" + name;
			
			
			// check to see if user exists
			if(Directory.Exists(path))
			{
				newUserDialog.nameError.text = name + " already exists.";
				return false;
			}else{
				
				// create user folder
				Directory.CreateDirectory(path);

				// add user settings file
				string settingsPath = path + "/.user_settings.json";
				// Stores the capitalized name and the chosen color under the keys name and color,
				// the same keys UsersButton.SetUser reads.
				JSONClass userSettings = new JSONClass();
				userSettings["name"] = name;
				userSettings["color"] = color;

				File.WriteAllText(settingsPath, userSettings.ToString(string.Empty));
				
				// Hidden without animation because the manager is told to load the new user right
				// away.
				HideNewUserDialog(false);
				
				manager.LoadUser(new DirectoryInfo( path ) );
				
				return true;
			}
		}else{
			newUserDialog.nameError.text = "Enter a name.";
			return false;
		}
	}
	
	public void DeleteUser(DirectoryInfo deleteUserInfo)
	{
		Debug.Log("DeleteUser: " + deleteUserInfo.FullName);
		
		// A failed delete is only logged; the list is refreshed either way and returns to page 0
		// without animation.
		if(deleteUserInfo.Exists){
			
			try
			{
				DeleteDirectory(deleteUserInfo.FullName);
			}
			catch( IOException e )
			{
	            Debug.LogWarning(e);
				Debug.LogWarning("Could not delete user: "+deleteUserInfo.Name+"!");
			}
		}
		
		RefreshUserList();
	}
	
	private  void DeleteDirectory(string target_dir)
	{
		string[] files = Directory.GetFiles(target_dir);
		string[] dirs = Directory.GetDirectories(target_dir);
		
		foreach(string file in files)
		{			
			// Clearing attributes such as read-only lets File.Delete remove the file; subfolders
			// are emptied depth-first, so the final non-recursive Directory.Delete sees an empty
			// folder.
			File.SetAttributes(file, FileAttributes.Normal);
			File.Delete(file);
        }
		
		foreach(string dir in dirs)
		{
			DeleteDirectory(dir);
		}
		
		Directory.Delete(target_dir, false);
	}
	
	/// <summary>
	/// Every folder in the persistent data path other than the users folder is moved into a
	/// users/Old Programs user with a green settings file, so it shows up as one more user in the
	/// list.
	/// </summary>
	public void CleanupOldPrograms()
	{
		DirectoryInfo appDir = new DirectoryInfo(Application.persistentDataPath);
		DirectoryInfo[] allDirs = appDir.GetDirectories();
		
		List<DirectoryInfo> programDirs = new List<DirectoryInfo>();
		
		foreach( DirectoryInfo dir in allDirs )
		{
			if(dir.FullName !=  usersDirectory.FullName){
				Debug.Log("Add directory to cleanup: " + dir.FullName);
				programDirs.Add(dir);
			}	
		}
		
		if(programDirs.Count > 0){
			string oldProgramsPath = usersDirectory.FullName + "/Old Programs";
			
			Debug.Log("Old Programs: " + oldProgramsPath);
			
			// Non-recursive Directory.Delete throws IOException on a non-empty folder; that is
			// caught and logged, CreateDirectory then does nothing on the existing path, and the
			// settings file is rewritten in place.
			if(Directory.Exists(oldProgramsPath)){
				try
				{
					Directory.Delete(oldProgramsPath);
				}
				catch( IOException )
				{
					Debug.LogWarning("Could not delete 'Old Programs' on cleanup!");
				}
			}
			
			// create user folder
			Directory.CreateDirectory(oldProgramsPath);

			// add user settings file
			string settingsPath = oldProgramsPath + "/.user_settings.json";
			JSONClass userSettings = new JSONClass();
			userSettings["name"] = "Old Programs";
			userSettings["color"] = "Green";

			File.WriteAllText(settingsPath, userSettings.ToString(string.Empty));
			
			foreach(DirectoryInfo dir in programDirs)
			{
				try
				{
					Debug.Log("Move: " + dir.FullName + " -> " + oldProgramsPath + "/" + dir.Name);
					// Each folder is moved separately, so one failed move only logs a warning and
					// the rest still proceed.
					Directory.Move(dir.FullName, oldProgramsPath + "/" + dir.Name);
				}
				catch( IOException )
				{
					Debug.LogWarning("Could not move '" + dir.FullName + "' on cleanup!");
				}
			}
		}
	}
	
	public void RefreshUserList(bool animate = false)
	{
		// Sorted case-insensitively by current culture, so the on-screen order does not depend on
		// file system enumeration.
		userDirectories = usersDirectory.GetDirectories();
		
		// Compare function that checks directories alphabetically
		Comparison<DirectoryInfo> byName = delegate(DirectoryInfo x, DirectoryInfo y)
		{
			return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
		};
		
		Array.Sort(userDirectories, byName);
		
		// Six slots per page, and page 0 spends one on the New User button: 5 users give ceil(6/6)
		// = 1 page, and 6 users give ceil(7/6) = 2.
		numPages = Mathf.CeilToInt((userDirectories.Length + 1) / 6f);
		
		GotoPage(0, animate);
	}
	
	/// <summary>
	/// Runs as a coroutine because the slide waits on timed delays; the paging methods guard with
	/// animating, but RefreshUserList does not.
	/// </summary>
	public void GotoPage(int pageIndex, bool animate)
	{
		StartCoroutine(ShowPage(pageIndex, animate));
	}
	
	public IEnumerator ShowPage(int pageIndex, bool animate)
	{
		int col = 0;
		int row = 0;
		
		// Grid of 3 columns by 2 rows: x = col × 580 - 580 gives -580, 0 and 580, and y = row ×
		// -635 - 360 gives -360 and -995.
		int offsetY = -360;
		int spacerX = 580;
        int spacerY = -635;
		
        Vector3 pos;
		
		// Any pending drag is dropped because its button is about to be destroyed.
		potentialDragItem = null;
		draggingItem = null;
		
		pageIndex = Mathf.Clamp(pageIndex, 0, numPages - 1);
		// Direction comes from the old index, so it must be computed before currentPageIndex is
		// overwritten; forward slides the old page to x = -3000 and brings the new one in from
		// +3000.
		bool forward = pageIndex > currentPageIndex;
		currentPageIndex = pageIndex;
		
		
		animating = true;
		AdjustButtons();
		
		// Handlers are removed before Destroy so destroyed buttons leave the HandleDown and
		// HandleUp paths, and any tween on the transform is killed with them.
		if(futurePage != null){
			UserItem[] existingItems = futurePage.transform.GetComponentsInChildren<UserItem>();
			foreach(UserItem item in existingItems)
			{
				item.OnDownUIItem -= HandleDown;
				item.OnReleaseUIItem -= HandleUp;
			}
			
			HOTween.Kill(futurePage.transform);
			UnityEngine.Object.Destroy(futurePage);
		}

		if(currentPage != null){
			if(animate){
				pos = Vector3.zero;
				pos.x = (forward) ? -3000 : 3000;
				
				HOTween.To(currentPage.transform, 0.5f, new TweenParms()
					.AutoKill(true)
					.Ease(EaseType.EaseOutCubic)
					.Prop("localPosition", pos)
					);
				
				// Waits for the slide-out to finish before the old page is removed.
				yield return new WaitForSeconds(0.5f);
			}

			// Checked again because the coroutine yielded, and another ShowPage run may have
			// destroyed the page meanwhile; Unity's null check reports destroyed objects as null.
			if(currentPage != null){
				UserItem[] existingItems = currentPage.transform.GetComponentsInChildren<UserItem>();
				foreach(UserItem item in existingItems)
				{
					item.OnDownUIItem -= HandleDown;
					item.OnReleaseUIItem -= HandleUp;
				}
				
				HOTween.Kill(currentPage.transform);
				UnityEngine.Object.Destroy(currentPage);
			}	
		}


		futurePage = new GameObject("futurePage");
		futurePage.transform.parent = contentHolder;
		
		// Resets any pan offset left from a swipe so the new page lands centered.
		contentHolder.transform.localPosition = Vector3.zero;

		Vector3 futurePosition = Vector3.zero;
		futurePosition.x = (forward) ? 3000 : -3000;
		
		futurePage.transform.localPosition = futurePosition;

		// Only page 0 holds the New User button, placed in the top-left slot, which shifts the
		// users one slot right.
		if(currentPageIndex == 0){
			pos = Vector3.zero;
        	pos.x = col * spacerX - spacerX;
        	pos.y = row * spacerY + offsetY;
			
			newUserButton = Instantiate(newUserButtonPrefab) as UserItem;
			newUserButton.Setup(null, "New User ...");
            newUserButton.transform.parent = futurePage.transform;
            newUserButton.transform.localPosition = pos;
			newUserButton.OnDownUIItem += HandleDown;
			newUserButton.OnReleaseUIItem += HandleUp;
			
			col++;
		}

        int numUsers = userDirectories.Length;
		// Page p starts at user 6p - 1 because page 0 has one slot fewer: page 0 starts at 0
		// (clamped from -1) and page 1 at 5; clamping to numUsers leaves the loop empty past the
		// end.
		int startIndex = (currentPageIndex * 6) - 1;
		startIndex = Mathf.Clamp(startIndex, 0, numUsers);
		for(int i = startIndex; i < numUsers; i++)
        {
			// Stops once the 2 × 3 grid is full.
			if(row >= 2 || col >= 3){
				break;
			}
			
			pos = Vector3.zero;
			pos.x = col * spacerX - spacerX;
			pos.y = row * spacerY + offsetY;
			
			DirectoryInfo userDirectory = userDirectories[i];
			
			UserItem userButton = Instantiate(userButtonPrefab) as UserItem;
			userButton.Setup(userDirectory, null);
			userButton.transform.parent = futurePage.transform;
			userButton.transform.localPosition = pos;
			userButton.OnDownUIItem += HandleDown;
			userButton.OnReleaseUIItem += HandleUp;
			
			col++;
			if(col >= 3){
				col = 0;
				row++;
			}
		}
		
		
		
		HOTween.To(futurePage.transform, 0.5f, new TweenParms()
			.AutoKill(true)
			.Ease(EaseType.EaseOutCubic)
			.Prop("localPosition", Vector3.zero)
		);
		
		yield return new WaitForSeconds(0.5f);
		
		// The new page becomes current only after its slide finishes, and animating stays true
		// until then.
		currentPage = futurePage;
		futurePage = null;
		
		if(currentPage != null)
		{
			currentPage.name = "currentPage";
		}
		
		animating = false;
		
		AdjustButtons();
	}
	
	 /// <summary>
	 /// Arrow buttons, keys, swipes and flicks all go through these guards, so requests made during
	 /// a slide or past either end are ignored.
	 /// </summary>
	 public void GotoNextPage()
    {
        if(!animating)
        {
            if(currentPageIndex < numPages - 1)
            {
				GotoPage(currentPageIndex + 1, true);
            }
        }
    }

    public void GotoPrevPage()
    {
        if(!animating)
        {
            if(currentPageIndex > 0)
            {
				GotoPage(currentPageIndex - 1, true);
			}
		}
	}
	
	 private void AdjustButtons()
    {
		// Arrows hide during slides and at either end; their alpha fades with the content's
		// distance from startAnchorPos: 0 units gives 1, 50 gives 0.5, and 100 or more gives 0 or
		// less.
		prevButton.gameObject.SetActive(!animating && currentPageIndex > 0);
		nextButton.gameObject.SetActive(!animating && currentPageIndex < numPages - 1);

		float alpha = 1.0f - Mathf.Abs(Vector3.Distance(contentHolder.transform.localPosition, startAnchorPos)/100);
		tk2dBaseSprite prevSprite = prevButton.gameObject.GetComponent<tk2dBaseSprite>();
		tk2dBaseSprite nextSprite = nextButton.gameObject.GetComponent<tk2dBaseSprite>();
		prevSprite.color = new Color(prevSprite.color.r, prevSprite.color.g, prevSprite.color.b, alpha);
		nextSprite.color = new Color(nextSprite.color.r, nextSprite.color.g, nextSprite.color.b, alpha);
    }
	
	private void HandleDown(tk2dUIItem clickedItem)
	{
		// Presses during a slide start no drag state, but the release still clears isDown.
		if(!animating){
			didSwipe = false;
			
			isDown = true;
			didChangePage = false;
			
			// startPos takes the pointer position that Update stored on the previous frame.
			startPos = position;
			startAnchorPos = contentHolder.transform.localPosition;
			mainAnchorPos = contentHolder.transform.localPosition;
			
			// The New User button can be tapped but never dragged.
			if(clickedItem != newUserButton){
				potentialDragItem = clickedItem as UserItem;
			}
			
			dragCountdown = 0.5f;
		}
	}
	
    private void HandleUp(tk2dUIItem clickedItem)
    {
		potentialDragItem = null;
		// Cleared even while a page animates, so the content stops following the pointer.
		isDown = false;
		
		// A release ends an item drag first; otherwise it resolves to a page change from drag
		// distance, then a flick, then a tap.
		if(draggingItem != null)
		{
			isDown = false;
			draggingItem.StopDragging();
		}else if(!animating){
			isDown = false;

			if(didChangePage)
			{
				if (whichway > 0) 
				{
					GotoNextPage ();
				}
				else if(whichway < 0)
				{
					GotoPrevPage ();
				}
			}
			else if(Mathf.Abs(inertiaDistance) > 25f && !didChangePage)
			{
				if(inertiaDistance < 0f)
	            {
	                GotoNextPage ();
	            }
	            else
	            {
	                GotoPrevPage ();	
	            }
			}
			
			// A tap is a release without a swipe on anything except the object named ScrollButton.
			if(!didSwipe && clickedItem.name != "ScrollButton"){
				if(clickedItem == newUserButton)
				{
					ShowNewUserDialog(true);
				}else{
					// Unhooked before loading, so a further release on that button cannot load the
					// user again.
					clickedItem.OnReleaseUIItem -= HandleUp;
					
					UserItem selectedItem = clickedItem as UserItem;

					if(selectedItem != null)
					{
						manager.LoadUser(selectedItem.userDirectoryInfo);
					}
				}
			}
			
		}
		
		draggingItem = null;
    }
	
	private void CheckPage()
	{
		// Example: dragging the content to x = -450 from a press at 0 is beyond 400, and because x
		// is negative it sets whichway = 1 for the next page.
		if(Vector3.Distance(contentHolder.transform.localPosition, startAnchorPos) > anchorOffset)
		{
			didChangePage = true;
			whichway = (contentHolder.transform.localPosition.x > 0) ? -1 : 1;
		}else{
			didChangePage = false;
		}
	}
	
	void Update () 
	{
		if(!animating){
			if(Input.touchCount == 1)
			{
		        if (Input.GetTouch(0).phase == TouchPhase.Moved)
				{
		            inertiaDistance = Input.GetTouch(0).deltaPosition.x;
		        }
		    }
			else
			{
				inertiaDistance = 0f;
			}
			
			// While the pointer is held and no item is dragging, the content follows the pointer's
			// horizontal movement since the press, keeping its y and z.
			if(isDown && draggingItem == null)
			{
				Vector2 posDiff = startPos - (Vector2)position;
				Vector3 newPos = new Vector3(mainAnchorPos.x - posDiff.x, contentHolder.transform.localPosition.y, contentHolder.transform.localPosition.z);
				
				contentHolder.transform.localPosition = Vector3.Lerp(contentHolder.transform.localPosition, newPos, cameraSpeed * Time.deltaTime);
				
				CheckPage();
				
				// Moving more than 1% of the screen width counts as a swipe and cancels any drag;
				// holding still counts dragCountdown down, and at 0 the pressed user button starts
				// dragging.
				if(Mathf.Abs(posDiff.x) > (Screen.width * 0.01f)){
					didSwipe = true;
					potentialDragItem = null;
				}else if(dragCountdown <= 0 && potentialDragItem != null){
					draggingItem = potentialDragItem;
					draggingItem.StartDragging();
					potentialDragItem = null;
				}else{
					dragCountdown -= Time.deltaTime;
				}
			}
			else
			{ 
				// When the pointer is not held, or an item is dragging, the content eases back to
				// the origin.
				contentHolder.transform.localPosition = Vector3.Lerp(contentHolder.transform.localPosition, Vector3.zero, snapBackSpeed * Time.deltaTime);
				potentialDragItem = null;
			}
			
			// Touch platforms read the first touch; desktop and editor platforms read the mouse
			// and also page with the arrow keys while the new user dialog is inactive.
			if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				if(Input.touchCount > 0)
				{
					position = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
				}
			}else if(
				Application.platform == RuntimePlatform.OSXEditor || 
				Application.platform == RuntimePlatform.OSXPlayer ||
				Application.platform == RuntimePlatform.OSXWebPlayer ||
				Application.platform == RuntimePlatform.WindowsPlayer ||
				Application.platform == RuntimePlatform.WindowsWebPlayer ||
				Application.platform == RuntimePlatform.WindowsEditor
			)
			{
				position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				
				if(!newUserDialog.gameObject.activeSelf){
					if(ULSInput.GetKeyDown(KeyCode.RightArrow))
					{
						GotoNextPage();
					}else if(ULSInput.GetKeyDown(KeyCode.LeftArrow)){
						GotoPrevPage();
					}
				}
			}

			// Runs every frame so the arrow fade tracks the drag.
			AdjustButtons();
		}
	}
}
