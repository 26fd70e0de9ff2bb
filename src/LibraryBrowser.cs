/*
 * Shows a paged grid of program buttons, six per page in three columns and two rows: a "New ..."
 * button, then the user's project folders sorted by name, then the built-in examples.
 * RefreshProjectList reads the folders and counts the pages. The ShowPage coroutine slides the old
 * page out, fades the gears, builds the new page off screen and slides it in, and holds the
 * animating flag meanwhile so input and page changes wait. Presses on the scroll area or on any
 * button drive a horizontal drag of contentHolder in Update. On release, HandleUp turns a long
 * enough drag or a flick into a page change, and a plain tap into loading that project. Holding a
 * deletable user project for DRAG_DELAY without moving starts dragging that item instead.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Holoville.HOTween;


public class LibraryBrowser : MonoBehaviour
{
    public TitleUIManager manager;
    /// <summary>
    /// Starts at 1 and is recounted by RefreshProjectList; every page index is clamped against it.
    /// </summary>
    private int numPages = 1;

    public tk2dUIItem nextButton;
    public tk2dUIItem prevButton;

    public Transform gears;
    public LibraryItem newProgramButtonPrefab;
    public LibraryItem userProgramButtonPrefab;
    public LibraryItem proceduresExampleButtonPrefab;
    public LibraryItem motorsExampleButtonPrefab;
    public LibraryItem repeatExampleButtonPrefab;
    public LibraryItem lightExampleButtonPrefab;
    public LibraryItem virtualExampleButtonPrefab;
    public LibraryItem joystickExampleButtonPrefab;
    public LibraryItem sensorsExampleButtonPrefab;
    public tk2dUIItem scrollButton;
	public Transform contentHolder;
    
    /// <summary>
    /// Folder names under the streaming assets path. Index e also picks examplePrefabs[e], so both
    /// arrays must keep the same order and the same length of 11.
    /// </summary>
    string[] examples = {
		"Accelerometer",
		"Infrared",
		"Joystick",
		"Light Sensor",
		"Procedures",
		"Repeat",
		"Reverse Motors",
		"Run Motors",
		"Set Power",
		"Touch Sensor LED",
		"Ultrasonic"
	};


	/// <summary>
	/// Display titles used in place of a folder name; examples with no entry pass null to Setup.
	/// </summary>
	Dictionary<string, string> exampleTitleOverrides = new Dictionary<string, string>();

    private DirectoryInfo[] userProjectDirectories;

    private int currentPageIndex = 0;
    private GameObject currentPage;
    private GameObject futurePage;
    /// <summary>
    /// Distance the content must be dragged from its start anchor before a release changes the
    /// page.
    /// </summary>
    private float anchorOffset = 400.0f;
    /// <summary>
    /// Per-second lerp rates: cameraSpeed for following the pointer, snapBackSpeed for returning
    /// contentHolder to zero.
    /// </summary>
    private float cameraSpeed = 25.0f;
    private float snapBackSpeed = 5.0f;

    /// <summary>
    /// Pointer position in world space. It is refreshed at the end of each Update and read as the
    /// drag start in HandleDown.
    /// </summary>
    private Vector3 position;
    /// <summary>
    /// True for the whole run of ShowPage. While set, it blocks the page buttons, touch handling
    /// and Update's drag logic.
    /// </summary>
    private bool animating = false;
	LibraryItem[] examplePrefabs;

    /// <summary>
    /// Seconds a deletable item must be held without swiping before it starts dragging.
    /// </summary>
    private const float DRAG_DELAY = 0.5f;
	private LibraryItem potentialDragItem;
	private LibraryItem draggingItem;
	private float dragCountdown;

    // Swipe Stuff
    private bool didSwipe = false;
    private bool isDown = false;
    private Vector2 startPos;
    private Vector2 startAnchorPos;
    private Vector2 mainAnchorPos;
    private float inertiaDistance;
    private bool didChangePage = false;
    private int whichway = 0;
    
    void Awake ()
    {
        // add overrides
		exampleTitleOverrides.Add ("Light Sensor", "Light Sensor Slot B");

		// Same order as examples. The motors prefab serves three examples, and the light and
		// sensors prefabs serve two each.
		examplePrefabs = new LibraryItem[] { virtualExampleButtonPrefab, sensorsExampleButtonPrefab, joystickExampleButtonPrefab, lightExampleButtonPrefab, proceduresExampleButtonPrefab, repeatExampleButtonPrefab, motorsExampleButtonPrefab, motorsExampleButtonPrefab, motorsExampleButtonPrefab, lightExampleButtonPrefab, sensorsExampleButtonPrefab };
    }

    public void OnEnable ()
    {
        scrollButton.OnDownUIItem += HandleDown;
        scrollButton.OnReleaseUIItem += HandleUp;
        
        nextButton.OnClick += GotoNextPage;
        prevButton.OnClick += GotoPrevPage;
    }

    public void OnDisable ()
    {
        scrollButton.OnDownUIItem -= HandleDown;
        scrollButton.OnReleaseUIItem -= HandleUp;
        
        nextButton.OnClick -= GotoNextPage;
        prevButton.OnClick -= GotoPrevPage;

        // Each button subscribes HandleDown and HandleUp when its page is built, so those handlers
        // are removed here.
        if (currentPage != null)
        {
            // remove touch handlers
            LibraryItem[] items = currentPage.transform.GetComponentsInChildren<LibraryItem>();
            foreach (LibraryItem item in items)
            {
                item.OnDownUIItem -= HandleDown;
                item.OnReleaseUIItem -= HandleUp;
            }
        }
    }


    public void Start ()
    {
        // Places the arrows a quarter of the extra screen width beyond ±830. An extent 2048 wide
        // gives 830 + round(388 / 4) = 927, and one 1660 wide gives 830.
        int x = 830 + Mathf.RoundToInt((manager.UICamera.ScreenExtents.width - 1660.0f) / 4.0f);
        prevButton.transform.localPosition = new Vector2(-x, prevButton.transform.localPosition.y);
        nextButton.transform.localPosition = new Vector2(x, nextButton.transform.localPosition.y);


        AdjustButtons();
    }

    public void RefreshProjectList()
    {
        userProjectDirectories = manager.currentUserDirectory.GetDirectories();
        // sort by name
        Array.Sort<DirectoryInfo>(userProjectDirectories, delegate(DirectoryInfo x, DirectoryInfo y) { return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase); });
        // Counts the "New ..." button, the user projects and the examples at six per page. For
        // example, 5 projects give (5 + 11 + 1) / 6 = 2.83, rounded up to 3 pages.
        numPages = Mathf.CeilToInt((userProjectDirectories.Length + examples.Length + 1) / 6.0f);
        // Returns to the first page without animation, which also happens after a delete.
        GotoPage(0, false);
    }
    
    public void GotoPage(int pageIndex, bool animate)
    {
        // Runs as a coroutine because building a page waits on tweens and on each user button
        // finishing its setup.
        StartCoroutine(ShowPage(pageIndex, animate));
    }
    
    public IEnumerator ShowPage (int pageIndex, bool animate)
    {
        int row = 0;
        int col = 0;
        int offsetY = -360;
        int spacerX = 580;
        int spacerY = -635;

		potentialDragItem = null;
		draggingItem = null;        
        
		// The direction is taken before currentPageIndex is replaced, so it compares against the
		// page being left.
		pageIndex = Mathf.Clamp(pageIndex, 0, numPages - 1);
		bool forward = pageIndex > currentPageIndex;
        
        // set current page
		currentPageIndex = pageIndex;
		animating = true;
		// With animating set, this hides both arrows until the new page is in place.
		AdjustButtons();
	        
        // destroy old futures
		if (futurePage != null)
		{
			// A page still being built by an earlier call is dropped. Its handlers are removed and
			// its tweens stopped before Destroy.
			LibraryItem[] items = futurePage.transform.GetComponentsInChildren<LibraryItem>();
			foreach(LibraryItem item in items)
			{
				item.OnDownUIItem -= HandleDown;
				item.OnReleaseUIItem -= HandleUp;
			}
			
			HOTween.Kill(futurePage.transform);
			Destroy(futurePage);
		}
	        
        // animate out current page
		if (currentPage != null)
		{
			if (animate)
			{
				// Animate current page
				Vector3 pos = Vector3.zero;
				// Going forward, the old page slides off to the left and the new one enters from
				// the right; going back reverses both.
				pos.x = forward ? -3000 : 3000;
				
				HOTween.To(currentPage.transform, 0.5f, new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseOutCubic).AutoKill(true)); 
				
				yield return new WaitForSeconds(0.5f);
			}
            // destroy old current
			if (currentPage != null)
			{
                LibraryItem[] items = currentPage.transform.GetComponentsInChildren<LibraryItem>();
                foreach(LibraryItem item in items)
                {
                    item.OnDownUIItem -= HandleDown;
                    item.OnReleaseUIItem -= HandleUp;
                }

                HOTween.Kill(currentPage.transform);
				Destroy(currentPage);
			}
        }
        
        // animate out gears
        float gearTime = 0.25f;
        // The gears become opaque while the page is built and fade back to transparent before the
        // new page slides in.
        tk2dSprite[] gearSprites = gears.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite gear in gearSprites)
        {
            Color gearColor = gear.color;
            gearColor.a = 1;
            HOTween.To(gear, gearTime, new TweenParms().Prop("color", gearColor).Ease(EaseType.EaseInOutCubic).AutoKill(true));
        }
        
        yield return new WaitForSeconds(gearTime);
        
        // create new page off screen
        futurePage = new GameObject("futurePage");
        futurePage.transform.parent = contentHolder;
        
        // set contentHolder position
        contentHolder.transform.localPosition = Vector3.zero;
        
        // The new page starts 3000 units to the side inside contentHolder, which has just been
        // reset to zero.
        Vector3 futurePosition;
        futurePosition = new Vector3();
        futurePosition.x = forward ? 3000 : -3000;
        futurePage.transform.localPosition = futurePosition;
        
        // Only the first page holds the "New ..." button, in the first slot, so user projects
        // there start at column 1.
        if (currentPageIndex == 0)
        {
            // add new program button
            
            Vector3 pos = new Vector3();
            
            // Slots sit at x = -580, 0 and 580, and at y = -360 and -995.
            pos.x = col * spacerX - spacerX;
            pos.y = row * spacerY + offsetY;
            
            LibraryItem newProgramButton = Instantiate(newProgramButtonPrefab) as LibraryItem;
            
            // setup new program button
			string newProgramPath = Application.streamingAssetsPath + "/NewProgram";
			DirectoryInfo newProgramDirectory = new DirectoryInfo(newProgramPath);
			newProgramButton.Setup(newProgramDirectory, "New ...");
            
            newProgramButton.transform.parent = futurePage.transform;
            newProgramButton.transform.localPosition = pos;
            
            newProgramButton.OnDownUIItem += HandleDown;
            newProgramButton.OnReleaseUIItem += HandleUp;

            col++;
            
        }
        
        int numUserProjects = userProjectDirectories.Length;
        // The first page shows "New ..." plus five projects, so page p starts at project 6p - 1.
        // Page 0 clamps -1 to 0, and page 1 starts at 5.
        int startIndex = (currentPageIndex * 6) - 1;
		startIndex = Mathf.Clamp(startIndex, 0, numUserProjects);
        
        for (int i = startIndex; i < numUserProjects && row < 2 && col < 3; i++)
        {
            Vector3 pos = new Vector3();
            pos.x = col * spacerX - spacerX;
            pos.y = row * spacerY + offsetY;
            
            DirectoryInfo userProjectDirectory = userProjectDirectories[i];
            Debug.Log("XXX" + userProjectDirectory.FullName);
            
            LibraryItem userProgramButton = Instantiate(userProgramButtonPrefab) as LibraryItem;
			// Only user projects can be deleted, and this flag is also what lets HandleDown start
			// a drag on them.
			userProgramButton.allowDelete = true;
            
            userProgramButton.Setup(userProjectDirectory, null);
            
            userProgramButton.transform.parent = futurePage.transform;
            userProgramButton.transform.localPosition = pos;
            
            userProgramButton.OnDownUIItem += HandleDown;
            userProgramButton.OnReleaseUIItem += HandleUp;

            col++;

			if (col >= 3)
            {
                col = 0;
                row++;
            }
            
            // Waits frame by frame until the button reports its setup complete before placing the
            // next one.
            while (userProgramButton.setupComplete == false)
            {
                yield return null;
            }
        }
        
        
        // Examples fill whatever slots are left after the projects.
        if (row < 2 && col < 3)
        {
			int numExampleProjects = examples.Length;
            int exampleIndex = 0;
            if (currentPageIndex > 0)
            {
                // Skips the examples already shown on earlier pages. With 2 projects, page 0 holds
                // New, 2 projects and examples 0 to 2, so page 1 starts at 6 - 1 - 2 = 3.
                exampleIndex = (currentPageIndex * 6) - 1 - userProjectDirectories.Length;
				exampleIndex = Mathf.Clamp(exampleIndex, 0, numExampleProjects);
            }
            
            for (int e = exampleIndex; e < numExampleProjects && row < 2 && col < 3; e++)
            {
                Vector3 pos = new Vector3();
                pos.x = col * spacerX - spacerX;
                pos.y = row * spacerY + offsetY;
                
                LibraryItem exampleProgramButton = Instantiate(examplePrefabs[e]) as LibraryItem;
                
                // setup button data
				string exampleProgramPath = Application.streamingAssetsPath + "/" + examples[e];
				DirectoryInfo exampleProgramDirectory = new DirectoryInfo(exampleProgramPath);
				if (exampleTitleOverrides.ContainsKey(examples[e]))
				{
					exampleProgramButton.Setup(exampleProgramDirectory, exampleTitleOverrides[examples[e]]);
				}
				else
				{
					exampleProgramButton.Setup(exampleProgramDirectory, null);
				}
                
                exampleProgramButton.transform.parent = futurePage.transform;
                exampleProgramButton.transform.localPosition = pos;
                
                exampleProgramButton.OnDownUIItem += HandleDown;
                exampleProgramButton.OnReleaseUIItem += HandleUp;

                col++;
                
                if (col >= 3)
                {
                    col = 0;
                    row++;
                }
            }
        }
        
        // animate in gears
        foreach (tk2dSprite gear in gearSprites)
        {
            Color gearColor = gear.color;
            gearColor.a = 0;
            HOTween.To(gear, gearTime, new TweenParms().Prop("color", gearColor).Ease(EaseType.EaseInOutCubic).AutoKill(true));
        }
        
        yield return new WaitForSeconds(gearTime);
        
        // animate in future page
        HOTween.To(futurePage.transform, 0.5f, new TweenParms().Prop("localPosition", Vector3.zero).Ease(EaseType.EaseOutCubic).AutoKill(true)); 
        
        yield return new WaitForSeconds(0.5f);
        
        // move future to current
        currentPage = futurePage;
        futurePage = null;
        
        if (currentPage != null)
        {
            currentPage.name = "currentPage";
        }
        
        animating = false;
        
        AdjustButtons();
    }
    
    // Go Forward a page
    public void GotoNextPage ()
    {
        if (!animating && currentPageIndex < numPages - 1)
        {
            GotoPage(currentPageIndex + 1, true);
        }
    }
    
    // Go Back a page
    public void GotoPrevPage ()
    {
        if (!animating && currentPageIndex > 0)
        {
            GotoPage(currentPageIndex - 1, true);
        }
    }
    
    // Hide or show buttons depending on page
    private void AdjustButtons()
    {
        // Each arrow shows only when no animation is running and another page exists in its
        // direction.
        prevButton.gameObject.SetActive(!animating && currentPageIndex > 0);
        nextButton.gameObject.SetActive(!animating && currentPageIndex < numPages - 1);

        //calc the alpha for the buttons based on state
        float alpha = 1.0f - Mathf.Abs(Vector3.Distance(contentHolder.transform.localPosition, startAnchorPos)/ 100.0f);

        // Arrow alpha falls with the content's distance from the start anchor: 1 at rest, 0.5 at
        // 50 units, 0 at 100.
        tk2dBaseSprite prevSprite = prevButton.gameObject.GetComponent<tk2dBaseSprite>();
        tk2dBaseSprite nextSprite = nextButton.gameObject.GetComponent<tk2dBaseSprite>();
        prevSprite.color = new Color(prevSprite.color.r, prevSprite.color.g, prevSprite.color.b, alpha);
        nextSprite.color = new Color(nextSprite.color.r, nextSprite.color.g, nextSprite.color.b, alpha);
    }

    public void DeleteProject(DirectoryInfo deleteProgramInfo)
    {
		// delete the project directory
        if (deleteProgramInfo.Exists)
        {
			// Only IOException is caught, and the list is refreshed either way.
			try
			{
				DeleteDirectory(deleteProgramInfo.FullName);
			}
			catch (IOException)
			{
				Debug.LogWarning("Could not delete project: " + deleteProgramInfo.Name + "!");
			}
        }

        // refresh the project list
        RefreshProjectList();
    }


	void DeleteDirectory(string target_dir)
	{
		string[] files = Directory.GetFiles(target_dir);
		string[] dirs = Directory.GetDirectories(target_dir);
		
		foreach (string file in files)
		{
			// Attributes are reset so that read-only files can also be deleted.
			File.SetAttributes(file, FileAttributes.Normal);
			File.Delete(file);
		}
		
		foreach (string dir in dirs)
		{
			DeleteDirectory(dir);
		}
		
		// A non-recursive delete works here because the files and subfolders were removed above.
		Directory.Delete(target_dir, false);
	}	

    // Touch Events
    private void HandleDown (tk2dUIItem clickedItem)
    {
        // Presses during a page transition are ignored.
        if (!animating)
        {
            didSwipe = false;
            isDown = true;
            didChangePage = false;
            
            // Drag offsets are measured from the pointer and content positions at the moment of
            // the press.
            startPos = position;

            startAnchorPos = contentHolder.transform.localPosition;
            mainAnchorPos = contentHolder.transform.localPosition;

			// check if a drag is to be started
			LibraryItem libraryItemDown = clickedItem as LibraryItem;
			if (libraryItemDown != null && libraryItemDown.allowDelete)
			{
				potentialDragItem = libraryItemDown;
			}

			// The countdown restarts on every press, even when no drag candidate was set.
			dragCountdown = DRAG_DELAY;
        }
    }

    private void HandleUp (tk2dUIItem clickedItem)
    {
		// kill drag on up
		potentialDragItem = null;

		// Releasing an item being dragged only ends the drag; no page change or project load
		// follows.
		if (draggingItem != null)
		{
			isDown = false;
			draggingItem.StopDragging();
		}
		else if (!animating)
        {
            isDown = false;
            if (didChangePage)
            {
                // whichway comes from CheckPage: positive goes forward, negative goes back.
                if (whichway > 0) {
                    GotoNextPage();
                } else if (whichway < 0) {
                    GotoPrevPage();
                }
            }
            else if (Mathf.Abs(inertiaDistance) > 25.0f && !didChangePage)
            {
                // A flick of more than 25 units in the last touch move changes the page even after
                // a short drag. A leftward, negative flick goes forward.
                if (inertiaDistance < 0.0f) {
                    GotoNextPage();
                } else {
                    GotoPrevPage();
                }
            }

            // A press with no swipe on any item other than the scroll button counts as a tap.
            // HandleUp is removed from that item first so it loads only once.
            if (!didSwipe && clickedItem.name != "ScrollButton")
            {
                clickedItem.OnReleaseUIItem -= HandleUp;
                
                // handle project touch up
                LibraryItem libraryItem = clickedItem as LibraryItem;
                if (libraryItem != null)
                {
                    // load project
                    manager.LoadProject(libraryItem.projectDirectoryInfo);
                }
            }
        }

		draggingItem = null;
    }
    
    // Check Touch Position
    private void CheckPage ()
    {
        // For example, content dragged to x = 450 from a start at 0 passes 400, and because x > 0
        // the release goes to the previous page.
        if (Vector3.Distance(contentHolder.transform.localPosition, startAnchorPos) > anchorOffset)
        {
            didChangePage = true;
            whichway = contentHolder.transform.localPosition.x > 0 ? -1 : 1;
        }
        else
        {
            didChangePage = false;
        }
    }
    
    void Update ()
    {
        if (!animating)
        {
            // Calc Your Distance Travelled
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Moved)
                {
                    // Keeps the x delta of the last moved touch as the flick measure; it is zeroed
                    // whenever the touch count is not exactly one.
                    inertiaDistance = Input.GetTouch(0).deltaPosition.x;
                }
            }
            else
            {
                inertiaDistance = 0.0f;
            }
            
            
            if (isDown && draggingItem == null)
            {
                // Calc Touch And Set
                Vector2 mDiff = startPos - (Vector2)position;
                
                Vector3 targetPos = new Vector3(mainAnchorPos.x - mDiff.x, contentHolder.transform.localPosition.y, contentHolder.transform.localPosition.z);
                // The content follows the pointer horizontally with a lerp scaled by frame time,
                // closing about 0.42 of the gap per frame at 60 fps (25 × 1/60).
                contentHolder.transform.localPosition = Vector3.Lerp(contentHolder.transform.localPosition, targetPos, cameraSpeed * Time.deltaTime);
                
                CheckPage();

				// Horizontal movement beyond 1% of Screen.width marks a swipe and cancels any
				// pending drag.
				if (Mathf.Abs(mDiff.x) > Screen.width * 0.01f)
				{
					didSwipe = true;
					potentialDragItem = null;
				}
				else if (dragCountdown <= 0.0f && potentialDragItem != null)
				{
					// start drag
					draggingItem = potentialDragItem;
					// The drag starts once the countdown has run out with a candidate still held.
					draggingItem.StartDragging();
					potentialDragItem = null;
                }
                else
                {
					// start dragging timer
					dragCountdown -= Time.deltaTime;
                }
                
                
            }
            else
            {
                // With no press, the content eases back to zero.
                contentHolder.transform.localPosition = Vector3.Lerp(contentHolder.transform.localPosition, Vector3.zero, snapBackSpeed * Time.deltaTime);
				potentialDragItem = null;
            }
            
            
            // Sets the pointer position for the next frame: from the first touch on mobile, and
            // from the mouse on desktop and editor players, where the arrow keys also turn pages.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (Input.touchCount > 0)
                {
                    position = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                }
            }
            else if (Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (ULSInput.GetKeyDown(KeyCode.RightArrow))
                {
                    GotoNextPage();
                }
                else if (ULSInput.GetKeyDown(KeyCode.LeftArrow))
                {
                    GotoPrevPage();
                }
            }
            
            // Run every frame so the arrow alpha follows the drag.
            AdjustButtons();
        }
    }
}
