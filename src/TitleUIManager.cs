/*
 * Runs the main editor screen, which has four tabs: Users, Library, Build and Controls. It builds
 * the animated side menus and pullout palettes, and turns mouse and touch input into panning,
 * pinch or wheel zoom, and dragging components onto a map or into the trash can. Update converts
 * the pointer into UI space and window space each frame. It then passes presses to CheckPan or
 * CheckGrab, holds to CheckMovement and Pan, and releases to EnableScroll, all of which share the
 * potentialGrab, checkMove and grabFollow state. MainMenuSelected picks which map input acts on.
 * statusOpened changes every menu height. Loading a project detaches the maps' change handlers
 * until both maps report completion, then regenerates the code once.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using SimpleJSON;

/// <summary>
/// Start reads a tk2dUIManager from this same GameObject and a MainController found anywhere in the
/// scene. It uses both directly, so both must exist before this component starts.
/// </summary>
public class TitleUIManager : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// Only acts while the Users tab is selected. HandleCortexButton then fades out to the scene
    /// named Cortex.
    /// </summary>
    public tk2dUIItem cortexButton;

    /// <summary>
    /// Converts the pointer into currUIMove and casts the grab rays. It also owns the child "Anchor
    /// (UpperLeft)", under which side menus and pullouts are created and found by name.
    /// </summary>
    public tk2dCamera UICamera;
    /// <summary>
    /// Converts the pointer into currWindowMove. Its forward axis and near clip plane set up the
    /// pan and wheel-zoom raycasts.
    /// </summary>
    public tk2dCamera WindowCamera;
    /// <summary>
    /// Parent of both maps. It is shown only on the Build and Controls tabs, and UpdateZoom
    /// measures the zoom centre in its local space.
    /// </summary>
    public GameObject MapsHolder;

    public ComponentMap componentMap;
    public ControlMap controlMap;

    public GameObject MainMenu;

    /// <summary>
    /// Prefab cloned once per side-menu entry in SetupSideMenu. It needs a BoxCollider, a
    /// tk2dUIItem and a BG child holding Icon and Arrow.
    /// </summary>
    public GameObject SideItem;
    /// <summary>
    /// Prefab for the pullout panel. GoToSideMenu expects children ScrollButton (with
    /// tk2dUIScrollableArea) and Scrollbar (with tk2dUIScrollbar).
    /// </summary>
    public GameObject PulloutItem;

    /// <summary>
    /// Component palettes, one per side-menu entry. GoToSideMenu instantiates a fresh copy each
    /// time a pullout opens, and the copy is destroyed with the pullout when it retracts.
    /// </summary>
    public GameObject MotorComponents;
    public GameObject ProcedureComponents;
    public GameObject LightsComponents;
    public GameObject LogicComponents;
    public GameObject MiscComponents;
    public GameObject ClipboardComponents;

    public GameObject ControlComponents;
    public GameObject PhysicalSensorComponents;
    public GameObject VirtualSensorComponents;

    public StatusTray StatusMenu;

    public SettingsPopup SettingsPopupPrefab;

    /// <summary>
    /// Main-menu and tab buttons. OnEnable routes them all to HandleClick, which dispatches on the
    /// clicked GameObject's name.
    /// </summary>
    public tk2dUIItem[] buttons;

    public UsersButton usersButton;

    /// <summary>
    /// Deactivated at Start so the template objects never show or take raycasts.
    /// </summary>
    public GameObject menuTemplates = null;

    public CodeView codeView;
    public SaveView saveView;
    public LibraryBrowser libraryBrowser;
    public UsersBrowser usersBrowser;

    /// <summary>
    /// Only its x is changed, by AdjustTrash, to keep the trash can clear of the code and save
    /// views.
    /// </summary>
    public Transform trashCanHolder;
    public TrashCan trashCan;

    /// <summary>
    /// Full-screen overlay shown by Block and hidden by UnBlock. While it is active, a two-finger
    /// touch does not start a zoom.
    /// </summary>
    public tk2dBaseSprite blocker;
    public tk2dUIItem blockerButton;

    public LoadingBar loadingBar;

    #endregion

    #region Private Variables
    /// <summary>
    /// Name of the current tab. It must equal the names of the main-menu child objects, because
    /// AdjustMainMenu compares them to it. It starts on Users.
    /// </summary>
    private string MainMenuSelected = "Users";
    /// <summary>
    /// Name of the side-menu entry whose pullout is open, or empty when none is. Clicking the same
    /// entry again closes the pullout.
    /// </summary>
    private string SideMenuSelected = string.Empty;

    private MainController mainController;
    /// <summary>
    /// False until LoadProgramFromJSON runs, and reset when the user goes to Library or Users.
    /// While false, AdjustMainMenu disables and dims every main-menu item except the selected tab
    /// and Users.
    /// </summary>
    private bool projectLoaded;

    /// <summary>
    /// Status tray flag held as 0 or 1 so it can be multiplied by StatusOffset in height formulas.
    /// GetBool turns it back into a bool for toggling.
    /// </summary>
    private int statusOpened;
    /// <summary>
    /// Height reserved at the top for the header. Side menus are placed at y = -HeaderOffset and
    /// their item heights subtract it.
    /// </summary>
    private float HeaderOffset = 120f;
    /// <summary>
    /// Height the status tray takes when open. It is subtracted from side-menu heights and from
    /// pullout visible lengths, and it is the tray's open y position.
    /// </summary>
    private float StatusOffset = 300f;
    /// <summary>
    /// Time the coroutines wait for a tween to finish before the next step. It equals
    /// TransitionSpeed, so each wait covers one full slide.
    /// </summary>
    private float TransitionDelay = 0.33f;
    private float TransitionSpeed = 0.33f;
    private bool sideMenuShowing = false;

    private Color sideMenuIconOnColor = new Color(1f, 1f, 1f, 1f);
    private Color sideMenuIconOffColor = new Color(0f, 0f, 0f, 0.098f);

    /// <summary>
    /// Finger distance from the previous frame. Each frame's zoom factor is the current distance
    /// divided by this.
    /// </summary>
    private float lastPinchDistance = 0f;
    private float lastScroll = 0f;
    /// <summary>
    /// UpdateZoom clamps the map's scale into this range. At a limit the scale factor becomes 1 and
    /// the map stops moving.
    /// </summary>
    private float minZoom = 0.5f;
    private float maxZoom = 1.5f;
    /// <summary>
    /// Width of the current pullout: 360 by default, 450 for Logic. It sets the retract target, and
    /// together with the 160-wide side column it sets the x past which a dragged layer-10 item is
    /// cloned onto a map.
    /// </summary>
    private float pulloutWidth = 360f;

    /// <summary>
    /// Where and when the last tap on WindowPanButton happened. CheckPan treats a second tap within
    /// 25 units and 0.66 s as a double tap.
    /// </summary>
    private Vector2 previousDoubleTapPosition = Vector2.zero;
    private float previousDoubleTapTime = 0;

    private tk2dUIManager uiManager = null;

    /// <summary>
    /// Pointer in UICamera world space, recomputed at the start of every Update before any input
    /// handling.
    /// </summary>
    [HideInInspector]
    public Vector2 currUIMove;
    /// <summary>
    /// Pointer in WindowCamera world space. Panning, zoom centring, drag following and trash
    /// distance are all measured with it.
    /// </summary>
    [HideInInspector]
    public Vector2 currWindowMove;

    /// <summary>
    /// Pointer position at the press. CheckMovement measures the drag vector from it to decide
    /// whether a drag has begun.
    /// </summary>
    private Vector2 startMove = Vector2.zero;
    /// <summary>
    /// True from a press on a component until CheckMovement either starts a drag or drops it
    /// because the move was mostly vertical.
    /// </summary>
    private bool checkMove = false;

    /// <summary>
    /// Local position of the grabbed object at the press. Layer-10 items keep this y while
    /// following the pointer, and return to this position when released before being cloned.
    /// </summary>
    private Vector3 potentialOrigin = Vector3.zero;
    private GameObject potentialGrab = null;
    /// <summary>
    /// Pointer minus the object's position at the press. Subtracting it while a layer-11 item is
    /// dragged keeps the same point of the object under the finger.
    /// </summary>
    private Vector2 potentialOffset = Vector2.zero;
    /// <summary>
    /// True once a drag has begun. Update then moves potentialGrab each frame, and EnableScroll
    /// handles the drop instead of a selection.
    /// </summary>
    private bool grabFollow = false;

    /// <summary>
    /// Set by PanDown and cleared by PanUp. Pan moves a map only while it is set.
    /// </summary>
    private bool isPanDown = false;
    private Vector3 panStartPos;
    private Vector3 mapStartPos;

    /// <summary>
    /// Pullout scroll sizes saved when the pullout opens. ChangeSideMenuSize chooses between the
    /// open and closed pair when the status tray toggles.
    /// </summary>
    private float scrollClosedLength;
    private float scrollbarClosedLength;
    private float scrollOpenLength;
    private float scrollbarOpenLength;

    /// <summary>
    /// Keys are either a grabbed GameObject, stored by CheckGrab with its local position, or a
    /// CodeComponent or ControlComponent, stored by CheckMovement with its world position. MoveBack
    /// reads the GameObject entries and HandleTrashDialog reads the component entries.
    /// </summary>
    private Dictionary<object, Vector3> originalPositions;
    /// <summary>
    /// Component waiting on the trash-can Yes or No. It is set in EnableScroll and cleared in
    /// HandleTrashDialog.
    /// </summary>
    private CodeComponent potentialRemoveCodeComponent = null;
    private ControlComponent potentialRemoveControlComponent = null;

    /// <summary>
    /// Blocker colour as set in the scene, captured in Start. Block fades back to it.
    /// </summary>
    private Color blockerColor;

    /// <summary>
    /// True while a pinch or wheel zoom is running. While set, dragged items do not open the trash
    /// can.
    /// </summary>
    private bool zooming = false;

    /// <summary>
    /// Folder of the signed-in user, set by LoadUser and cleared on the Users tab. Project paths
    /// are built as this plus "/" plus the project name.
    /// </summary>
    [HideInInspector]
    public DirectoryInfo currentUserDirectory = null;

    /// <summary>
    /// Parsed settings of the user, holding name and color. It is null on the Users tab and passed
    /// to usersButton for display.
    /// </summary>
    [HideInInspector]
    public JSONNode currentUserSettings = null;

    /// <summary>
    /// Set by every map change and cleared by Save, by leaving for Library or Users, and after a
    /// load completes. While set, the Users and Library buttons ask for confirmation first.
    /// </summary>
    [HideInInspector]
    public bool projectHasChanged = false;

    #endregion

    #region Init Methods

    public void Start()
    {
        // keep the screen always on
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Must exist before any press, because CheckGrab and CheckMovement write to it.
        originalPositions = new Dictionary<object, Vector3>();

        menuTemplates.SetActive(false);

        trashCan.gameObject.SetActive(false);
        // Yes and No both call HandleTrashDialog, which tells them apart by comparing the button
        // with trashCan.yesButton.
        trashCan.yesButton.OnClickUIItem += HandleTrashDialog;
        trashCan.noButton.OnClickUIItem += HandleTrashDialog;

        uiManager = gameObject.GetComponent<tk2dUIManager>();
        // Multi-touch is enabled only on Android and iOS. Elsewhere the mouse path in Update is
        // used.
        uiManager.UseMultiTouch = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

        // MainController is persistent
        mainController = FindObjectOfType(typeof(MainController)) as MainController;
        // Removes the splash object held by the persistent MainController when this screen first
        // starts.
        if (mainController.splash != null)
        {
            Destroy(mainController.splash.gameObject);
        }

        mainController.firstLoad = false;

        // MainMenuSelected starts as Users, so the screen opens on the user browser with the maps
        // hidden.
        GoToMainMenu(MainMenuSelected, !projectLoaded);

        // Every change in either map goes through HandleComponentMapChange. LoadProgramFromJSON
        // removes these handlers during a load and adds them back afterwards.
        componentMap.OnChange += HandleComponentMapChange;
        controlMap.OnChange += HandleComponentMapChange;

        // Hidden without animation, so both views start closed without a visible slide.
        codeView.Hide(false, 0.5f);
        saveView.Hide(false, 0.33f);

        // The colour must be read before UnBlock sets the sprite to clear. Reversing the order
        // would store a transparent colour and Block would show nothing.
        blockerColor = blocker.color;
        UnBlock();

        // Reset to 0 and hidden until LoadProgramFromJSON shows it.
        loadingBar.SetPercent(0);
        loadingBar.gameObject.SetActive(false);
    }

    private void HandleCortexButton()
    {
        if (MainMenuSelected == "Users")
            mainController.FadeOutToScene("Cortex");
    }

    /// <summary>
    /// Regenerates the code text on each change and sends the sensor types found (which depend on
    /// StatusMenu.debugMode) to BrainManager, then marks the project as changed.
    /// </summary>
    private void HandleComponentMapChange()
    {
        codeView.SetCode(GenerateCode());

        BrainManager.Instance.UpdateCortexSensorTypes(CodeGenerator.GetSensorTypes(StatusMenu.debugMode));

        projectHasChanged = true;
    }

    #endregion

    #region CodeGenerator

    /// <summary>
    /// Combines the procedures and variables of the component map with the physical sensors of the
    /// control map.
    /// </summary>
    public string GenerateCode()
    {
        return CodeGenerator.GenerateCode(componentMap.procedureComponents, componentMap.variableComponents, controlMap.physicalSensorComponents);
    }

    /// <summary>
    /// Checks the program before compiling and returns the first problem found as a user message,
    /// or null when every check passes. The per-procedure checks stop at the first failure. The
    /// flags collected in the loop then allow checks across procedures: a variable used in one
    /// procedure is satisfied by a CodeMakeGlobal in any procedure.
    /// </summary>
    public string PreCompileCheck()
    {
        bool withVariable = false;
        bool makeGlobal = false;
        bool withControl = false;
        bool hasControl = false;
        bool call = false;
        bool procedure = false;

        List<CodeComponent> procedureComponents = componentMap.procedureComponents;

        // Scan through each comonent
        foreach (CodeComponent p in procedureComponents)
        {
            // Searches include inactive children and the procedure object itself, so hidden blocks
            // count too.
            CodeEnd[] ends = p.gameObject.GetComponentsInChildren<CodeEnd>(true);

            // Needs exactly one END per procedure: zero fails, and so do two.
            if (ends.Length != 1)
            {
                return "You are missing an END component. Make sure all your procedures have an END.";
            }

            Connection[] connections = p.gameObject.GetComponentsInChildren<Connection>(true); 
            foreach (Connection c in connections)
            {
                // Every value connection must be filled, whatever its gender.
                if (c.type == ConnectionType.Value && c.attachedConnection == null)
                {
                    return "You are missing a value component. Make sure all value connections have something attached.";
                }

                // Only female logic sockets must be filled. A loose male logic end passes.
                if (c.type == ConnectionType.Logic && c.gender == ConnectionGender.Female && c.attachedConnection == null)
                {
                    return "You are missing a logic component. Make sure all your logic statements are complete.";
                }

                // Parentheses are counted once per logic expression: over the whole subtree under the
                // logic connection of a block that does not itself hang in a logic chain.
                if (c.type == ConnectionType.Logic && (c.parentComponent.childConnection == null || c.parentComponent.childConnection.type != ConnectionType.Logic))
                {
                    // Counts are taken over the whole subtree below the connection's GameObject,
                    // and only the two counts are compared. Two opens and one close, for example,
                    // produce the message below.
                    CodeLeftParenthesis[] lefts = c.gameObject.GetComponentsInChildren<CodeLeftParenthesis>(true);
                    CodeRightParenthesis[] rights = c.gameObject.GetComponentsInChildren<CodeRightParenthesis>(true);

                    if (lefts.Length != rights.Length)
                    {
                        return "You are missing a parenthesis component. Make sure you have matching open and closes parenthesis.";
                    }
                }
            }

            // Each flag only goes from false to true, so it records whether any procedure contains
            // that block type.
            CodeWithVariable[] withVariableBlocks = p.gameObject.GetComponentsInChildren<CodeWithVariable>(true);
            if (withVariableBlocks.Length > 0) {
                withVariable = true;
            }

            CodeMakeGlobal[] makeGlobalBlocks = p.gameObject.GetComponentsInChildren<CodeMakeGlobal>(true);
            if (makeGlobalBlocks.Length > 0) {
                makeGlobal = true;
            }

            CodeWithControl[] withControlBlocks = p.gameObject.GetComponentsInChildren<CodeWithControl>(true);
            if (withControlBlocks.Length > 0) {
                withControl = true;
            }

            CodeCall[] callBlocks = p.gameObject.GetComponentsInChildren<CodeCall>(true);
            if (callBlocks.Length > 0) {
                call = true;
            }

            // Set when at least one scanned component is itself a CodeProcedure. A CodeCall
            // anywhere then passes the check below.
            if (p is CodeProcedure) {
                procedure = true;
            }
        }

        if (withVariable && !makeGlobal)
        {
            return "You are missing a variable. Make sure you make a variable to use.";
        }

        // Only virtual sensors or user controls count here. Physical sensors do not satisfy a
        // CodeWithControl block.
        hasControl = (controlMap.virtualSensorComponents.Count > 0 || controlMap.userControlComponents.Count > 0);
        if (withControl && !hasControl) {
            return "You are missing a virtual control or sensor. Make sure you have a virtual control or sensor on the controls tab.";
        }

        if (call && !procedure) {
            return "You are missing a procedure. Make sure you make a procedure to call.";
        }

        // Null means every check passed.
        return null;
    }

    #endregion
    #region UI

    /// <summary>
    /// Shows the content that belongs to tabName. Build and Controls show MapsHolder with one map
    /// active and its settings refreshed. Any other tab hides the maps, closes the code and save
    /// views, stops the running program and shows the library or user browser with a refreshed
    /// list. The main menu is repainted at the end.
    /// </summary>
    private void GoToMainMenu(string tabName, bool disableOtherItems = false, bool center = false)
    {
        // The brain selection dialog is closed on every tab change.
        StatusMenu.HideSelectBrainDialog(false);

        MainMenuSelected = tabName;

        if (MainMenuSelected == "Build") {
            libraryBrowser.gameObject.SetActive(false);
            usersBrowser.gameObject.SetActive(false);
            MapsHolder.SetActive(true);
            componentMap.RefreshComponentSettings();
            componentMap.gameObject.SetActive(true);
            controlMap.gameObject.SetActive(false);
        } else if (MainMenuSelected == "Controls") {
            libraryBrowser.gameObject.SetActive(false);
            usersBrowser.gameObject.SetActive(false);
            MapsHolder.SetActive(true);
            componentMap.gameObject.SetActive(false);
            controlMap.RefreshComponentSettings();
            controlMap.gameObject.SetActive(true);
        } else {
            MapsHolder.SetActive(false);

            if (codeView.isOpen) {
                codeView.Hide(false, 0.5f);
                // When reached through ShowSection, input is turned back on once SetupSideMenu
                // finishes, or immediately if a program is running.
                DisableInputs();
            }

            if (saveView.isOpen) {
                saveView.Hide(false, 0.33f);
                DisableInputs();
            }

            // Leaving the map tabs always stops any program running on the brain.
            BrainManager.Instance.StopProgram();

            if (MainMenuSelected == "Library") {
                usersBrowser.gameObject.SetActive(false);
                libraryBrowser.gameObject.SetActive(true);
                libraryBrowser.RefreshProjectList();
            } else if (MainMenuSelected == "Users") {
                libraryBrowser.gameObject.SetActive(false);
                usersBrowser.gameObject.SetActive(true);
                usersBrowser.RefreshUserList();
            }
        }
        

        AdjustMainMenu();
    }

    /// <summary>
    /// Repaints each child of MainMenu according to its name. The selected tab gets the light
    /// background. An unselected Users item only refreshes its user label. Every other item is
    /// disabled and dimmed while no project is loaded. Otherwise it is enabled, and Code and Save
    /// take the darker background while their view is open. The trash can is repositioned last.
    /// </summary>
    private void AdjustMainMenu()
    {
        Color MainMenuBGColor = new Color(240f / 255f, 245f / 255f, 247f / 255f, 1f);
        Color MenuBarBGColor = new Color(0f, 102f / 255f, 121f / 255f, 1f);
        Color MenuBarBGSelectedColor = new Color(0f, 75f / 255f, 91f / 255f , 1f);
        Color MenuBarFontColor = new Color(24f / 255f, 117f / 255f, 135f / 255f, 1f);

        Color MenuBarIconOnColor = new Color(83f / 255f, 177f / 255f, 181f / 255f, 1f);
        Color MenuBarIconOffColor = new Color(214f / 255f, 238f / 255f, 240f / 255f, 1f);
        Color MenuBarIconDisableColor = new Color(83f / 255f, 177f / 255f, 181f / 255f, 0.2f);

        foreach (Transform MenuItem in MainMenu.transform)
        {
            tk2dUIItem item = MenuItem.GetComponent<tk2dUIItem>();
            // Each menu item must have a BG child with an Icon child, and both must carry the tk2d
            // sprite types fetched here.
            tk2dSlicedSprite BG = MenuItem.FindChild("BG").GetComponent<tk2dSlicedSprite>();
            tk2dSprite Icon = MenuItem.FindChild("BG").FindChild("Icon").GetComponent<tk2dSprite>();

            if (MenuItem.name == MainMenuSelected) {
                BG.color = MainMenuBGColor;
                Icon.color = MenuBarFontColor;
            } else if (MenuItem.name == "Users") {
                // Only the label is updated here, so the Users item keeps its current colours.
                usersButton.SetUser(currentUserSettings);
            } else {
                BG.color = MenuBarBGColor;

                // Without a project, every remaining item is off, including Code and Save.
                if (!projectLoaded) {
                    item.enabled = false;
                    Icon.color = MenuBarIconDisableColor;
                } else {
                    item.enabled = true;
                    if (MenuItem.name == "Code") {
                        BG.color = codeView.isOpen ? MenuBarBGSelectedColor : MenuBarBGColor;
                        Icon.color = (MainMenuSelected != "Users" || MainMenuSelected != "Library") ? MenuBarIconOnColor : MenuBarIconDisableColor;
                        item.enabled = (MainMenuSelected != "Users" || MainMenuSelected != "Library");
                    } else if (MenuItem.name == "Save") {
                        BG.color = saveView.isOpen ? MenuBarBGSelectedColor : MenuBarBGColor;
                        Icon.color = (MainMenuSelected != "Users" || MainMenuSelected != "Library") ? MenuBarIconOnColor : MenuBarIconDisableColor;
                        item.enabled = (MainMenuSelected != "Users" || MainMenuSelected != "Library");
                    } else {
                        Icon.color = MenuBarIconOffColor;
                    }
                }
            }
        }

        // Position the trash can
        AdjustTrash();
    }

    /// <summary>
    /// Sets the trash can's x to the smallest of 0, the save view's x minus 600 and the code view's
    /// x minus 600, counting only open views. With the code view open at x 500 the trash moves to
    /// -100. At x 700 the result would be 100, which is above 0, so it stays at 0.
    /// </summary>
    private void AdjustTrash()
    {
        Vector3 pos = trashCanHolder.localPosition;
        pos.x = 0f;
        if (saveView.isOpen) {
            if ((saveView.transform.localPosition.x - 600f) < pos.x)
                pos.x = saveView.transform.localPosition.x - 600f;
        }
        if (codeView.isOpen) {
            if ((codeView.transform.localPosition.x - 600f) < pos.x)
                pos.x = codeView.transform.localPosition.x - 600f;
        }

        trashCanHolder.localPosition = pos;
    }

    /// <summary>
    /// Coroutine that opens the pullout for tabName, or only closes the current one when tabName is
    /// null. It recolours the icons, retracts any open pullout and collapses the other arrows.
    /// After a wait if something retracted, it reveals the chosen arrow, builds and sizes a new
    /// pullout and slides it in. The caller has already disabled input; it is turned back on at the
    /// end.
    /// </summary>
    private IEnumerator GoToSideMenu(string tabName)
    {
        // Exact-name lookup, so a side menu already renamed SideMenu-Cleaning is never chosen
        // here.
        GameObject SideMenu = UICamera.transform.FindChild("Anchor (UpperLeft)").FindChild("SideMenu").gameObject;

        // With a null tabName no entry matches, so every icon turns off.
        foreach (Transform SideMenuItem in SideMenu.transform)
        {
            tk2dSprite Icon = SideMenuItem.FindChild("BG").FindChild("Icon").GetComponent<tk2dSprite>();

            if (SideMenuItem.name == tabName)
            {
                Icon.color = sideMenuIconOnColor;
            }
            else
            {
                Icon.color = sideMenuIconOffColor;
            }
        }

        // Destroy Pullout Menu
        bool didKillPullout = false;
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "PulloutMenu") {
                didKillPullout = true;
                // The retracting menu is renamed so that exact-name searches for "PulloutMenu"
                // skip it while it animates out. Searches using IndexOf, as in ChangeSideMenuSize,
                // still match it.
                child.name = "PulloutMenu-Cleaning";
                TweenParms tp = new TweenParms();
                tp.AutoKill(true);
                tp.Ease(EaseType.EaseOutCubic);
                // Retracts to minus the current width, so a 450-wide Logic pullout goes fully off
                // screen.
                tp.Prop("localPosition", new Vector3(-pulloutWidth, -120f, 30f));
                // DestroyAfterTween receives the GameObject through the OnComplete parameters and
                // destroys it when the slide ends.
                tp.OnComplete(DestroyAfterTween, child.gameObject);
                HOTween.To(child, TransitionSpeed, tp);
            }
        }

        // Deselect previously selected
        foreach (Transform SideMenuItem in SideMenu.transform)
        {
            tk2dClippedSprite Arrow = SideMenuItem.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();
            if (SideMenuItem.name != tabName) {
                TweenParms tp = new TweenParms();
                tp.AutoKill(true);
                tp.Ease(EaseType.EaseOutCubic);
                // A clip rect starting at x 1 hides the arrow. Tweening back to (0,0,1,1) brings
                // it into view again.
                tp.Prop("ClipRect", new Rect(1f, 0f, 1f, 1f));
                HOTween.To(Arrow, TransitionSpeed * 0.5f, tp);
            }
        }
        
        // Waits only if a pullout was retracting, so a first open from an empty state does not
        // pause.
        if (didKillPullout) {
            yield return new WaitForSeconds(TransitionDelay);
        }
        
        // Select this SideMenu Item
        if (tabName != null) {
            foreach (Transform SideMenuItem in SideMenu.transform)
            {
                tk2dClippedSprite Arrow = SideMenuItem.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();
                if (SideMenuItem.name == tabName) {
                    TweenParms tp = new TweenParms();
                    // Delayed by half a transition, so the new arrow appears after the others have
                    // begun collapsing.
                    tp.Delay(TransitionSpeed * 0.5f);
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("ClipRect", new Rect(0f, 0f, 1f, 1f));
                    HOTween.To(Arrow, TransitionSpeed * 0.5f, tp);
                }
            }
            
            // Named exactly PulloutMenu so DisableScroll, EnableScroll and the retract loops can
            // find it.
            GameObject PulloutMenu = Instantiate(PulloutItem) as GameObject;
            PulloutMenu.name = "PulloutMenu";
            PulloutMenu.transform.parent = UICamera.transform.FindChild("Anchor (UpperLeft)");
            // Reset on every open, before the switch, so that only the Logic case's
            // ResizePulloutMenu call leaves a wider value.
            pulloutWidth = 360f;
            int contentLength = 0;

            GameObject ComponentContainer = null;
            // Each side-menu entry name selects one palette prefab. These names must match the
            // ones SetupSideMenu gives its items.
            switch (tabName)
            {
                case "Motors":
                    ComponentContainer = Instantiate(MotorComponents) as GameObject;
                    break;
                case "Procedures":
                    ComponentContainer = Instantiate(ProcedureComponents) as GameObject;
                    break;
                case "Lights":
                    ComponentContainer = Instantiate(LightsComponents) as GameObject;
                    break;
                case "Logic":
                    ComponentContainer = Instantiate(LogicComponents) as GameObject;
                    ResizePulloutMenu(PulloutMenu, 450f);
                    break;
                case "Misc":
                    ComponentContainer = Instantiate(MiscComponents) as GameObject;
                    break;
                case "Clipboard":
                    ComponentContainer = Instantiate(ClipboardComponents) as GameObject;
                    break;
                case "Control":
                    ComponentContainer = Instantiate(ControlComponents) as GameObject;
                    break;
                case "PhysicalSensors":
                    ComponentContainer = Instantiate(PhysicalSensorComponents) as GameObject;
                    break;
                case "VirtualSensors":
                    ComponentContainer = Instantiate(VirtualSensorComponents) as GameObject;
                    break;
            }

            ComponentContainer.name = "Container";
            // The palette becomes the content of the scrollable area, placed one unit in front of
            // it on z.
            ComponentContainer.transform.parent = PulloutMenu.transform.Find("ScrollButton");
            ComponentContainer.transform.localPosition = new Vector3(0f, 0f, -1f);

            // Start pulled in
            PulloutMenu.transform.localPosition = new Vector3(-pulloutWidth, -120f, 30f);

            // Update all collider centers
            tk2dUIItem[] items = ComponentContainer.GetComponentsInChildren<tk2dUIItem>();
            // UpdateParent is called after the re-parenting and hover is enabled on every item in
            // the palette.
            for (int i = 0; i < items.Length; i++)
            {
                items[i].UpdateParent();
                items[i].isHoverEnabled = true;
            }
            // Only the five Build palettes get larger touch targets. The Controls palettes keep
            // their prefab colliders.
            if (tabName == "Motors" || tabName == "Procedures" || tabName == "Lights" || tabName == "Logic" || tabName == "Misc")
            {
                BoxCollider[] colliders = ComponentContainer.GetComponentsInChildren<BoxCollider>();
                for (int i = 0; i < colliders.Length; i++)
                {
                    // Each collider grows by 60 divided by the object's scale, so the growth is 60
                    // units after scaling. At scale 0.5 the size rises by 120, which shows as 60.
                    colliders[i].size = new Vector3(colliders[i].size.x + (60f / colliders[i].transform.localScale.x), colliders[i].size.y + (60f / colliders[i].transform.localScale.y), colliders[i].size.z);
                }
            }

            // Find the furthest item
            float furthestItem = 0f;
            // Finds the direct child with the lowest y, the item furthest down. The search starts
            // at 0, so a palette with nothing below 0 leaves this null.
            Transform furthestItemTransform = null;
            foreach (Transform child in ComponentContainer.transform)
            {
                if (child.localPosition.y < furthestItem)
                {
                    furthestItem = child.localPosition.y;
                    furthestItemTransform = child;
                }
            }
            // Content length is the depth of the lowest item plus half its scaled collider height
            // plus a 50 margin. For example, y -900 with a 100-high collider at scale 1 gives 900
            // + 50 + 50 = 1000. Without a collider the margin is 100.
            if (furthestItemTransform != null && furthestItemTransform.GetComponent<BoxCollider>() != null)
                contentLength = (int)Mathf.Abs(furthestItem) + (int)((furthestItemTransform.GetComponent<BoxCollider>().size.y * 0.5f * furthestItemTransform.localScale.y) + 50f);
            else
                contentLength = (int)Mathf.Abs(furthestItem) + 100;

            PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().contentContainer = ComponentContainer;

            // Open and closed content lengths are equal. Only the visible length and the scrollbar
            // length shrink by StatusOffset when the tray is open.
            scrollClosedLength = contentLength;
            scrollbarClosedLength = PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>().scrollBarLength;
            scrollOpenLength = contentLength;
            scrollbarOpenLength = scrollbarClosedLength - StatusOffset;

            // The visible area is 1416 with the tray closed and 1416 minus StatusOffset with it
            // open.
            if (statusOpened == 1) {
                PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().ContentLength = contentLength;
                PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().VisibleAreaLength = 1416f - StatusOffset;
                PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>().scrollBarLength = scrollbarOpenLength;
            } else {
                PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().ContentLength = contentLength;
                PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().VisibleAreaLength = 1416f;
                PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>().scrollBarLength = scrollbarClosedLength;
            }

            TweenParms ptp2 = new TweenParms();
            ptp2.AutoKill(true);
            ptp2.Ease(EaseType.EaseOutCubic);
            // Slides in to x 160, just right of the 160-wide side menu column.
            ptp2.Prop("localPosition", new Vector3(160f, -120f, 30f));
            HOTween.To(PulloutMenu.transform, TransitionSpeed, ptp2);
            yield return new WaitForSeconds(TransitionDelay);
        }

        // Runs on both paths, including the close-only path with a null tabName.
        EnableInputs();
    }

    /// <summary>
    /// Widens or narrows a pullout. The background and scroll area become width minus 2, the border
    /// takes the full width, the mask moves to the right edge, and the scrollbar and its handle sit
    /// 15 in from it. At 450 this gives sprites 448 wide and the scrollbar at x 435. Missing sprite
    /// components are skipped. The new width is recorded so retracts and drag bounds follow it.
    /// </summary>
    private void ResizePulloutMenu(GameObject menu, float width)
    {
        tk2dSlicedSprite background = menu.GetComponent<tk2dSlicedSprite>();
        if (background) {
            background.dimensions = new Vector2(width - 2, background.dimensions.y);
        }
        tk2dSlicedSprite scrollBackground = menu.transform.Find("ScrollButton").GetComponent<tk2dSlicedSprite>();
        if (scrollBackground) {
            scrollBackground.dimensions = new Vector2(width - 2, scrollBackground.dimensions.y);
        }
        tk2dSlicedSprite border = menu.transform.Find("Border").GetComponent<tk2dSlicedSprite>();
        if (border) {
            border.dimensions = new Vector2(width, border.dimensions.y);
        }
        Transform mask = menu.transform.Find("Mask");
        if (mask) {
            mask.localPosition = new Vector3(width, mask.localPosition.y, mask.localPosition.z);
        }
        Transform scroll = menu.transform.Find("Scrollbar");
        if (scroll) {
            scroll.localPosition = new Vector3(width - 15f, scroll.localPosition.y, scroll.localPosition.z);
        }
        Transform scrollHandle = menu.transform.Find("ScrollHandle");
        if (scrollHandle) {
            scrollHandle.localPosition = new Vector3(width - 15f, scrollHandle.localPosition.y, scrollHandle.localPosition.z);
        }
        pulloutWidth = width;
    }

    /// <summary>
    /// Starts the hide only if a side menu is showing.
    /// </summary>
    public void HideSideMenu()
    {
        if (sideMenuShowing)
        {
            StartCoroutine(HideSideMenuRoutine());
        }
    }

    /// <summary>
    /// Builds the side menu for the current tab when none is showing. Tabs other than Build and
    /// Controls build nothing.
    /// </summary>
    public void ShowSideMenu()
    {
        if (!sideMenuShowing)
        {
            StartCoroutine(SetupSideMenu(MainMenuSelected));
        }
    }

    /// <summary>
    /// Coroutine that retracts the pullout, collapses all arrows, waits, and then unhooks and
    /// slides away the side menu. Both flags are cleared first, so ShowSideMenu can be called again
    /// at once. Unlike SetupSideMenu, it leaves input as it is.
    /// </summary>
    private IEnumerator HideSideMenuRoutine()
    {
        sideMenuShowing = false;
        SideMenuSelected = string.Empty;

        // Destroy Pullout Menu
        bool didKillPullout = false;
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "PulloutMenu")
            {
                didKillPullout = true;
                // Renamed so that exact-name searches for PulloutMenu skip it while it animates
                // out.
                child.name = "PulloutMenu-Cleaning";
                TweenParms tp = new TweenParms();
                tp.AutoKill(true);
                tp.Ease(EaseType.EaseOutCubic);
                tp.Prop("localPosition", new Vector3(-pulloutWidth, -120f, 30f));
                tp.OnComplete(DestroyAfterTween, child.gameObject);
                // Runs at three quarters of the normal speed, matching the shorter wait below.
                HOTween.To(child, TransitionSpeed * 0.75f, tp);
            }
        }

        // Deselect previously selected
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "SideMenu") {
                foreach (Transform SideMenuItem in child)
                {
                    tk2dClippedSprite Arrow = SideMenuItem.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();
                    TweenParms tp = new TweenParms();
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("ClipRect", new Rect(1f, 0f, 1f, 1f));
                    HOTween.To(Arrow, TransitionSpeed, tp);
                }
            }
        }

        if (didKillPullout)
        {
            yield return new WaitForSeconds(TransitionDelay * 0.75f);
        }

        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "SideMenu")
            {
                // The rename keeps the outgoing menu out of later exact-name lookups.
                // ChangeSideMenuSize still resizes it, because it matches by substring.
                child.name = "SideMenu-Cleaning";
                tk2dUIItem[] items = child.GetComponentsInChildren<tk2dUIItem>();
                for (int i = 0; i < items.Length; i++)
                {
                    // Unhooked before the slide-out, so clicks on the departing menu no longer
                    // reach HandleClick.
                    items[i].OnClickUIItem -= HandleClick;
                }
                AnimateSideMenu(child.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Coroutine that replaces any side menu with one for tabName. Five entries are built for Build
    /// and three for Controls; any other tab builds nothing but still marks the menu as showing.
    /// The old pullout retracts first and the old side menu slides out second, each followed by a
    /// wait only if it existed. Input is re-enabled after the new menu's slide.
    /// </summary>
    private IEnumerator SetupSideMenu(string tabName)
    {
        // Cleared so the next click on any entry opens its pullout rather than closing one.
        SideMenuSelected = string.Empty;

        // Destroy Pullout Menu
        bool didKillPullout = false;
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "PulloutMenu") {
                didKillPullout = true;
                child.name = "PulloutMenu-Cleaning";
                TweenParms tp = new TweenParms();
                tp.AutoKill(true);
                tp.Ease(EaseType.EaseOutCubic);
                tp.Prop("localPosition", new Vector3(-pulloutWidth, -120f, 30f));
                tp.OnComplete(DestroyAfterTween, child.gameObject);
                HOTween.To(child, TransitionSpeed * 0.75f, tp);
            }
        }
        
        // Deselect previously selected
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "SideMenu") {
                foreach (Transform SideMenuItem in child)
                {
                    tk2dClippedSprite Arrow = SideMenuItem.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();
                    TweenParms tp = new TweenParms();
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("ClipRect", new Rect(1f, 0f, 1f, 1f));
                    HOTween.To(Arrow, TransitionSpeed, tp);
                }
            }
        }
        
        if (didKillPullout) {
            yield return new WaitForSeconds(TransitionDelay * 0.75f);
        }

        // Destroy any side menus
        bool didKillSide = false;
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "SideMenu")
            {
                didKillSide = true;
                // Renamed before sliding out so the new menu, which reuses the name SideMenu, is
                // never confused with it.
                child.name = "SideMenu-Cleaning";
                tk2dUIItem[] items = child.GetComponentsInChildren<tk2dUIItem>();
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].OnClickUIItem -= HandleClick;
                }
                AnimateSideMenu(child.gameObject, false);
            }
        }

        if (didKillSide) {
            yield return new WaitForSeconds(TransitionDelay);
        }

        Color orangeBG = new Color(249f / 255f, 158f / 255f, 63f / 255f, 1f);
        Color redBG = new Color(210f / 255f, 62f / 255f, 37f / 255f, 1f);
        Color blueBG = new Color(81f / 255f, 178f / 255f, 182f / 255f, 1f);
        Color greenBG = new Color(186f / 255f, 216f / 255f, 118f / 255f, 1f);
        Color magentaBG = new Color(174f / 255f, 44f / 255f, 87f / 255f, 1f);
        Color grayBG = new Color(167f / 255f, 169f / 255f, 172f / 255f, 1f);

        GameObject SideMenu = null;

        int SideMenuItems = 0;

        float itemHeight = 0f;
        // 160 is also the distance a hidden menu sits off screen to the left and the x where
        // pullouts stop.
        float itemWidth = 160f;
        
        switch (tabName)
        {
            case "Build":
                SideMenuItems = 5;
                // Splits the height left after the header, and after the tray when open, evenly
                // among the items. For a native height of 1000 this gives (1000 - 120) / 5 = 176
                // each, or (1000 - 300 - 120) / 5 = 116 with the tray open.
                itemHeight = (UICamera.NativeResolution.y - ((float)statusOpened * StatusOffset) - HeaderOffset) / (float)SideMenuItems;

                SideMenu = new GameObject("SideMenu");
                SideMenu.transform.parent = UICamera.transform.FindChild("Anchor (UpperLeft)");
                // Created off screen at x -160. AnimateSideMenu then slides it to x 0.
                SideMenu.transform.localPosition = new Vector3(-160f, -HeaderOffset, 1f);
                for (int i = 0; i < SideMenuItems; i++)
                {
                    // A Unity tag must exist in the project's tag list before it can be assigned,
                    // so the tags 0 to 4 have to be defined there.
                    GameObject MenuObject = Instantiate(SideItem) as GameObject;
                    // The item index is stored in the tag. ChangeSideMenuSize parses it back to
                    // restack the items.
                    MenuObject.tag = i.ToString();
                    MenuObject.transform.parent = SideMenu.transform;
                    // Items stack downward from the menu's top edge, one item height apart.
                    MenuObject.transform.localPosition = new Vector3(0f, (float)-i * itemHeight, 0f);

                    tk2dUIItem item = MenuObject.GetComponent<tk2dUIItem>();
                    item.OnClickUIItem += HandleClick;

                    BoxCollider Collide = MenuObject.GetComponent<BoxCollider>();
                    // The item's pivot is its top-left corner, so the collider centre sits half a
                    // width right and half a height down.
                    Collide.center = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), 0f);
                    Collide.size = new Vector3(itemWidth, itemHeight, 1f);

                    tk2dSlicedSprite BG = MenuObject.transform.FindChild("BG").GetComponent<tk2dSlicedSprite>();
                    tk2dSprite Icon = MenuObject.transform.FindChild("BG").FindChild("Icon").GetComponent<tk2dSprite>();
                    tk2dClippedSprite Arrow = MenuObject.transform.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();

                    // Zero borders let the sliced sprite fill exactly the computed item size.
                    BG.SetBorder(0f, 0f, 0f, 0f);
                    BG.dimensions = new Vector2(itemWidth, itemHeight);

                    Icon.color = sideMenuIconOffColor;
                    Icon.transform.localPosition = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), -1f);

                    // The arrow starts hidden and sits one unit past the item's right edge at
                    // mid-height.
                    Arrow.ClipRect = new Rect(1f, 0f, 1f, 1f);
                    Arrow.transform.localPosition = new Vector3(itemWidth + 1f, (-itemHeight * 0.5f), -1f);
                    
                    // The names set here are the keys HandleClick and GoToSideMenu switch on.
                    switch (i)
                    {
                        case 0:
                            MenuObject.name = "Motors";
                            BG.color = orangeBG;
                            Icon.SetSprite("MotorsIcon");
                            break;
                        case 1:
                            MenuObject.name = "Procedures";
                            BG.color = redBG;
                            Icon.SetSprite("ProceduresIcon");
                            break;
                        case 2:
                            MenuObject.name = "Lights";
                            BG.color = blueBG;
                            Icon.SetSprite("LightsIcon");
                            break;
                        case 3:
                            MenuObject.name = "Logic";
                            BG.color = greenBG;
                            Icon.SetSprite("LogicIcon");
                            break;
                        case 4:
                            MenuObject.name = "Misc";
                            BG.color = magentaBG;
                            Icon.SetSprite("MiscIcon");
                            break;
                        case 5:
                            MenuObject.name = "Clipboard";
                            BG.color = grayBG;
                            Icon.SetSprite("ClipboardIcon");
                            break;
                    }
                }
                AnimateSideMenu(SideMenu, true);

                break;
            // Same layout as Build with three items, so each is taller.
            case "Controls":
                SideMenuItems = 3;
                itemHeight = (UICamera.NativeResolution.y - ((float)statusOpened * StatusOffset) - HeaderOffset) / (float)SideMenuItems;

                SideMenu = new GameObject("SideMenu");
                SideMenu.transform.parent = UICamera.transform.FindChild("Anchor (UpperLeft)");
                SideMenu.transform.localPosition = new Vector3(-160f, -HeaderOffset, 1f);
                for (int i = 0; i < SideMenuItems; i++)
                {
                    GameObject MenuObject = Instantiate(SideItem) as GameObject;
                    MenuObject.tag = i.ToString();
                    MenuObject.transform.parent = SideMenu.transform;
                    MenuObject.transform.localPosition = new Vector3(0f, (float)-i * itemHeight, 0f);
                    
                    tk2dUIItem item = MenuObject.GetComponent<tk2dUIItem>();
                    item.OnClickUIItem += HandleClick;
                    
                    BoxCollider Collide = MenuObject.GetComponent<BoxCollider>();
                    Collide.center = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), 0f);
                    Collide.size = new Vector3(itemWidth, itemHeight, 1f);
                    
                    tk2dSlicedSprite BG = MenuObject.transform.FindChild("BG").GetComponent<tk2dSlicedSprite>();
                    tk2dSprite Icon = MenuObject.transform.FindChild("BG").FindChild("Icon").GetComponent<tk2dSprite>();
                    tk2dClippedSprite Arrow = MenuObject.transform.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();
                    
                    BG.SetBorder(0f, 0f, 0f, 0f);
                    BG.dimensions = new Vector2(itemWidth, itemHeight);
                    
                    Icon.color = sideMenuIconOffColor;
                    Icon.transform.localPosition = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), -1f);
                    
                    Arrow.ClipRect = new Rect(1f, 0f, 1f, 1f);
                    Arrow.transform.localPosition = new Vector3(itemWidth + 1f, (-itemHeight * 0.5f), -1f);
                    
                    switch (i)
                    {
                    case 0:
                        MenuObject.name = "PhysicalSensors";
                        BG.color = greenBG;
                        Icon.SetSprite("PhysicalSensorsIcon");
                        break;
                    case 1:
                        MenuObject.name = "VirtualSensors";
                        BG.color = blueBG;
                        Icon.SetSprite("VirtualSensorsIcon");
                        break;
                    case 2:
                        MenuObject.name = "Control";
                        BG.color = orangeBG;
                        Icon.SetSprite("ControlIcon");
                        break;
                    }
                }
                AnimateSideMenu(SideMenu, true);
                
                break;
        }

        // Set only after the build and before the wait. The wait lets the slide-in finish before
        // input returns.
        sideMenuShowing = true;
        yield return new WaitForSeconds(TransitionDelay);
        EnableInputs();
    }

    /// <summary>
    /// Slides a side menu in to x 0, or out to x -160 and then destroys it. On the way out its z is
    /// first pushed to 10, behind a new menu created at z 1, so a replacement that slides in at the
    /// same time draws over it.
    /// </summary>
    private void AnimateSideMenu(GameObject SideMenu, bool pullOut)
    {
        if (pullOut)
        {
            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseOutCubic);
            tp.Prop("localPosition", new Vector3(0f, -HeaderOffset, 1f));
            HOTween.To(SideMenu.transform, TransitionSpeed, tp);
        } else {
            SideMenu.transform.localPosition = new Vector3(SideMenu.transform.localPosition.x, SideMenu.transform.localPosition.y, 10f);
            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseOutCubic);
            tp.Prop("localPosition", new Vector3(-160f, -HeaderOffset, 10f));
            tp.OnComplete(DestroyAfterTween, SideMenu);
            HOTween.To(SideMenu.transform, TransitionSpeed, tp);
        }
    }

    /// <summary>
    /// Completion callback for retract tweens. The first OnComplete parameter is the GameObject to
    /// destroy.
    /// </summary>
    private void DestroyAfterTween(TweenEvent e)
    {
        GameObject target = (e.parms as object[])[0] as GameObject;
        Destroy(target);
    }
    
    /// <summary>
    /// Re-lays out side menus and pullouts after statusOpened changes, either tweened or instantly,
    /// and resizes the code view to the same visible height. Menus are matched by substring, so
    /// ones already animating out are resized too. Item heights come from the current child count
    /// and each item's numeric tag.
    /// </summary>
    private void ChangeSideMenuSize(bool crunch, bool instant = false)
    {
        // Size SideMenu
        float itemWidth = 160f;
        float itemHeight = 0f;

        foreach (Transform SideMenu in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (SideMenu.name.IndexOf("SideMenu") == -1) {
                continue;
            }
            int SideMenuItems = SideMenu.childCount;
            // Uses the same formula as SetupSideMenu, so it must run after statusOpened has been
            // updated.
            itemHeight = (UICamera.NativeResolution.y - ((float)statusOpened * StatusOffset) - HeaderOffset) / (float)SideMenuItems;
            foreach (Transform SideMenuItem in SideMenu)
            {
                BoxCollider Collide = SideMenuItem.GetComponent<BoxCollider>();
                tk2dSlicedSprite BG = SideMenuItem.FindChild("BG").GetComponent<tk2dSlicedSprite>();
                tk2dSprite Icon = SideMenuItem.FindChild("BG").FindChild("Icon").GetComponent<tk2dSprite>();
                tk2dClippedSprite Arrow = SideMenuItem.FindChild("BG").FindChild("Arrow").GetComponent<tk2dClippedSprite>();

                if (instant)
                {
                    // int.Parse needs the numeric tag SetupSideMenu assigned. Any other tag would
                    // throw.
                    SideMenuItem.localPosition = new Vector3(0f, (float)-int.Parse(SideMenuItem.tag) * itemHeight, 0f);

                    Collide.center = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), 0f);
                    Collide.size = new Vector3(itemWidth, itemHeight, 1f);

                    BG.dimensions = new Vector2(itemWidth, itemHeight);

                    Icon.transform.localPosition = new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), -1f);

                    Arrow.transform.localPosition = new Vector3(itemWidth + 1f, (-itemHeight * 0.5f), -1f);
                }
                else
                {
                    // Position, collider, background, icon and arrow each get a tween with the
                    // same speed and ease, so they stay in step.
                    TweenParms tp = new TweenParms();
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("localPosition", new Vector3(0f, (float)-int.Parse(SideMenuItem.tag) * itemHeight, 0f));
                    HOTween.To(SideMenuItem, TransitionSpeed, tp);

                    TweenParms tp2 = new TweenParms();
                    tp2.AutoKill(true);
                    tp2.Ease(EaseType.EaseOutCubic);
                    tp2.Prop("center", new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), 0f));
                    tp2.Prop("size", new Vector3(itemWidth, itemHeight, 1f));
                    HOTween.To(Collide, TransitionSpeed, tp2);

                    TweenParms tp3 = new TweenParms();
                    tp3.AutoKill(true);
                    tp3.Ease(EaseType.EaseOutCubic);
                    tp3.Prop("dimensions", new Vector2(itemWidth, itemHeight));
                    HOTween.To(BG, TransitionSpeed, tp3);

                    TweenParms tp4 = new TweenParms();
                    tp4.AutoKill(true);
                    tp4.Ease(EaseType.EaseOutCubic);
                    tp4.Prop("localPosition", new Vector3(itemWidth * 0.5f, (-itemHeight * 0.5f), -1f));
                    HOTween.To(Icon.transform, TransitionSpeed, tp4);

                    TweenParms tp5 = new TweenParms();
                    tp5.AutoKill(true);
                    tp5.Ease(EaseType.EaseOutCubic);
                    tp5.Prop("localPosition", new Vector3(itemWidth + 1f, (-itemHeight * 0.5f), -1f));
                    HOTween.To(Arrow.transform, TransitionSpeed, tp5);
                }
            }
        }

        // Size Pullout
        foreach (Transform PulloutMenu in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (PulloutMenu.name.IndexOf("PulloutMenu") == -1) {
                continue;
            }
            if (instant)
            {
                // The instant path sets the saved lengths directly. The values match the ones
                // chosen when the pullout opened.
                if (statusOpened == 1) {
                    PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().ContentLength = scrollOpenLength;
                    PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().VisibleAreaLength = 1416f - StatusOffset;
                    PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>().scrollBarLength = scrollbarOpenLength;
                } else {
                    PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().ContentLength = scrollClosedLength;
                    PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().VisibleAreaLength = 1416f;
                    PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>().scrollBarLength = scrollbarClosedLength;
                }
            }
            else
            {
                if (statusOpened == 1) {
                    TweenParms tp = new TweenParms();
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("ContentLength", scrollOpenLength);
                    HOTween.To(PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>(), TransitionSpeed, tp);
                    
                    TweenParms tp2 = new TweenParms();
                    tp2.AutoKill(true);
                    tp2.Ease(EaseType.EaseOutCubic);
                    // The literal 300 equals StatusOffset's current value, so the tweened and
                    // instant paths reach the same visible length.
                    tp2.Prop("VisibleAreaLength", 1416 - 300);
                    HOTween.To(PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>(), TransitionSpeed, tp2);
                    
                    TweenParms tp3 = new TweenParms();
                    tp3.AutoKill(true);
                    tp3.Ease(EaseType.EaseOutCubic);
                    tp3.Prop("scrollBarLength", scrollbarOpenLength);
                    HOTween.To(PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>(), TransitionSpeed, tp3);
                } else {
                    TweenParms tp = new TweenParms();
                    tp.AutoKill(true);
                    tp.Ease(EaseType.EaseOutCubic);
                    tp.Prop("ContentLength", scrollClosedLength);
                    HOTween.To(PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>(), TransitionSpeed, tp);
                    
                    TweenParms tp2 = new TweenParms();
                    tp2.AutoKill(true);
                    tp2.Ease(EaseType.EaseOutCubic);
                    tp2.Prop("VisibleAreaLength", 1416);
                    HOTween.To(PulloutMenu.transform.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>(), TransitionSpeed, tp2);
                    
                    TweenParms tp3 = new TweenParms();
                    tp3.AutoKill(true);
                    tp3.Ease(EaseType.EaseOutCubic);
                    tp3.Prop("scrollBarLength", scrollbarClosedLength);
                    HOTween.To(PulloutMenu.transform.FindChild("Scrollbar").GetComponent<tk2dUIScrollbar>(), TransitionSpeed, tp3);
                }
            }
        }

        // Keeps the code view's visible height matching the pullout: 1416, or 1416 minus 300 with
        // the tray open.
        if (statusOpened == 1) {
            codeView.Resize(1416 - 300, !instant, TransitionSpeed);
        } else {
            codeView.Resize(1416, !instant, TransitionSpeed);
        }
    }

    /// <summary>
    /// Opens the tray to y StatusOffset, or closes it to y 0, or to y -100 when hide is set, as
    /// when leaving for Library or Users. Menus are resized to match, and the tab label fades out
    /// while the tray is open.
    /// </summary>
    private void GoToStatusMenu(bool pullOut, bool hide = false)
    {
        // Both colours have the same RGB; only alpha differs, so the label fades without changing
        // hue.
        Color Inactive = new Color(0.7254902f, 0.7411765f, 0.7490196f, 0f);
        Color Active = new Color(0.7254902f, 0.7411765f, 0.7490196f, 1f);

        if (pullOut)
        {
            statusOpened = 1;
            // statusOpened must be set before resizing, because ChangeSideMenuSize reads it to
            // pick heights and lengths.
            ChangeSideMenuSize(true, false);

            TweenParms tp2 = new TweenParms();
            tp2.AutoKill(true);
            tp2.Ease(EaseType.EaseOutCubic);
            tp2.Prop("color", Inactive);
            HOTween.To(StatusMenu.transform.FindChild("Tab").FindChild("TabText").GetComponent<tk2dTextMesh>(), TransitionSpeed, tp2);

            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseOutCubic);
            tp.Prop("localPosition", new Vector3(StatusMenu.transform.localPosition.x, StatusOffset, StatusMenu.transform.localPosition.z));
            HOTween.To(StatusMenu.transform, TransitionSpeed, tp);
        }
        else
        {
            // -100 moves the tray below the visible area instead of leaving its tab showing.
            int posY = 0;
            if (hide) {
                posY = -100;
            }

            statusOpened = 0;
            ChangeSideMenuSize(false, false);

            TweenParms tp2 = new TweenParms();
            tp2.AutoKill(true);
            tp2.Ease(EaseType.EaseOutCubic);
            tp2.Prop("color", Active);
            HOTween.To(StatusMenu.transform.FindChild("Tab").FindChild("TabText").GetComponent<tk2dTextMesh>(), TransitionSpeed, tp2);

            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseOutCubic);
            tp.Prop("localPosition", new Vector3(StatusMenu.transform.localPosition.x, posY, StatusMenu.transform.localPosition.z));
            HOTween.To(StatusMenu.transform, TransitionSpeed, tp);
        }
    }

    /// <summary>
    /// Copies s one character at a time, leaving out spaces and any character whose one-character
    /// string equals System.Environment.NewLine. Because the result is built by repeated
    /// concatenation, long inputs allocate a new string for each kept character.
    /// </summary>
    private string RemoveEmpties(string s)
    {
        string fixedString = string.Empty;
        foreach (char c in s)
        {
            if (c.ToString() != System.Environment.NewLine && c.ToString() != string.Empty && c.ToString() != " ")
            {
                fixedString += c.ToString();
            }
        }
        return fixedString;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// OnEnable and OnDisable add and remove the same handlers, so repeated enable cycles never
    /// stack duplicate subscriptions.
    /// </summary>
    public void OnEnable()
    {
        cortexButton.OnClick += HandleCortexButton;

        foreach (tk2dUIItem button in buttons)
        {
            button.OnClickUIItem += HandleClick;
        }
    }

    public void OnDisable()
    {
        cortexButton.OnClick -= HandleCortexButton;

        foreach (tk2dUIItem button in buttons)
        {
            button.OnClickUIItem -= HandleClick;
        }
    }

    /// <summary>
    /// Turns off all tk2d UI input and repaints the main menu, so the menu reflects the current tab
    /// and which views are open.
    /// </summary>
    public void DisableInputs()
    {
        uiManager.InputEnabled = false;
        AdjustMainMenu();
    }

    public void EnableInputs()
    {
        uiManager.InputEnabled = true;
        AdjustMainMenu();
    }

    /// <summary>
    /// Switches to a tab. Going to Library or Users disconnects the brain, drops the loaded project
    /// and hides the tray. Going to Build or Controls brings back the tray tab if the tray was
    /// closed and tries to reconnect. Then the content and side menu are rebuilt. Choosing the
    /// current tab does nothing.
    /// </summary>
    private void ShowSection(string sectionName)
    {
        if (MainMenuSelected == sectionName) return;

        if (sectionName == "Library" || sectionName == "Users") {
            // Unsaved changes are discarded here without a prompt; the prompt happens earlier, in
            // HandleClick.
            BrainManager.Instance.DisconnectBrain();
            projectHasChanged = false;
            projectLoaded = false;
            
            GoToStatusMenu(false, true);
        } else {
            // Only a closed tray is touched, which brings it back from -100 to y 0; an open tray
            // stays open.
            if (statusOpened == 0) {
                GoToStatusMenu(false);
            }

            // The upload state is changed only when the reconnect reports success.
            if (BrainManager.Instance.ReconnectBrain()) {
                StatusMenu.uploadState = StatusTray.UploadState.Connected;
            }
        }
        
        // Set before DisableInputs, so the repaint inside it already highlights the new tab.
        MainMenuSelected = sectionName;
        // Inputs stay off until SetupSideMenu finishes. When no side menu is built, they are
        // re-enabled right away.
        DisableInputs();
        GoToMainMenu(sectionName, !projectLoaded);

        // While a program runs, no side menu is built, so components cannot be dragged in.
        if (!BrainManager.Instance.programIsRunning) {
            StartCoroutine(SetupSideMenu(sectionName));
        } else {
            EnableInputs();
        }

        // The Users tab signs the user out by clearing the folder and settings.
        if (sectionName == "Users") {
            currentUserDirectory = null;
            currentUserSettings = null;
            usersButton.SetUser(null);
        } else {
            usersButton.SetUser(currentUserSettings);
        }
    }

    /// <summary>
    /// Shows a Yes/No dialog. The handler is attached after the dialog is shown and removes itself
    /// on the first answer, so later dialogs do not call it again.
    /// </summary>
    private void ConfirmClose()
    {
        string Dialog = "Are you sure you want to close this project? Your progress will be lost.";
        string[] Options = new string[] {"No-No", "Yes-Yes"};
        ULSUIManager.ShowDialog(Dialog, Options);
        ULSUIManager.OnDialogButtonCallback += HandleConfirmClose;
    }
    /// <summary>
    /// Any answer other than Yes leaves the project open.
    /// </summary>
    private void HandleConfirmClose(string buttonName)
    {
        ULSUIManager.OnDialogButtonCallback -= HandleConfirmClose;
        if (buttonName == "Yes") {
            ShowLibrary();
        }
    }

    private void ConfirmLogout()
    {
        string Dialog = "Would you like to logout? Your progress will be lost.";
        string[] Options = new string[] {"No-No", "Yes-Yes"};
        ULSUIManager.ShowDialog(Dialog, Options);
        ULSUIManager.OnDialogButtonCallback += HandleConfirmLogout;
    }
    private void HandleConfirmLogout(string buttonName)
    {
        ULSUIManager.OnDialogButtonCallback -= HandleConfirmLogout;
        if (buttonName == "Yes") {
            ShowUsers();
        }
    }

    /// <summary>
    /// The save view is closed with animation before the tab switch. ShowSection then hides it
    /// without animation only if it still reports open.
    /// </summary>
    private void ShowLibrary()
    {
        if (saveView.isOpen)
        {
            saveView.Hide(true, TransitionSpeed);
        }

        ShowSection("Library");
    }

    private void ShowUsers()
    {
        if (saveView.isOpen)
        {
            saveView.Hide(true, TransitionSpeed);
        }

        ShowSection("Users");
    }

    /// <summary>
    /// Central click router for main-menu buttons, side-menu items and the status tab, keyed on the
    /// clicked object's name. Users and Library ask first when there are unsaved changes. Code and
    /// Save toggle their views so that only one is open. Side entries toggle their pullout, and Tab
    /// toggles the tray.
    /// </summary>
    private void HandleClick(tk2dUIItem clickedItem)
    {
        // When one view must close before the other opens, the opening view waits one transition
        // so the slides do not overlap.
        float codeDelay = 0f;

        switch (clickedItem.name)
        {
            case "Users":
                if (projectHasChanged) {
                    ConfirmLogout();
                } else {
                    ShowUsers();
                }
                break;
            case "Library":
                if (projectHasChanged) {
                    ConfirmClose();
                } else {
                    ShowLibrary();
                }
                break;
            case "Build":
            case "Controls":
                if (saveView.isOpen) {
                    saveView.Hide(true, TransitionSpeed);
                }

                ShowSection(clickedItem.name);
                break;

            case "Code":
                if (codeView.isOpen) {
                    codeView.Hide(true, TransitionSpeed);
                } else {
                    if (saveView.isOpen) {
                        saveView.Hide(true, TransitionSpeed);
                        codeDelay = TransitionSpeed;
                    }
                    // The code is regenerated on every open, so the view always matches the maps.
                    codeView.SetCode(GenerateCode());
                    codeView.Show(true, TransitionSpeed, codeDelay);
                }
                break;

            // Opening Save also switches to Build and centres the component map, the same view
            // Save stores the project from.
            case "Save":
                if (saveView.isOpen) {
                    saveView.Hide(true, TransitionSpeed);
                } else {
                    if (codeView.isOpen) {
                        codeView.Hide(true, TransitionSpeed);
                        codeDelay = TransitionSpeed;
                    }
                    saveView.Show(true, TransitionSpeed, codeDelay);

                    // show build screen
                    ShowSection("Build");
                    componentMap.CenterInWindow();
                }
                break;
            case "Motors":
            case "Procedures":
            case "Lights":
            case "Logic":
            case "Misc":
            case "Clipboard":
            case "PhysicalSensors":
            case "VirtualSensors":
            case "Control":
                // Slide out the pullout
                if (SideMenuSelected == clickedItem.name)
                {
                    // A second click on the open entry closes its pullout. Input stays off until
                    // GoToSideMenu ends.
                    SideMenuSelected = string.Empty;
                    DisableInputs();
                    StartCoroutine(GoToSideMenu(null));
                } else {
                    SideMenuSelected = clickedItem.name;
                    DisableInputs();
                    StartCoroutine(GoToSideMenu(clickedItem.name));
                }

                break;

            // Toggles the tray: GetBool turns the 0/1 flag into the current state and the negation
            // selects the other one.
            case "Tab":
                GoToStatusMenu(!GetBool(statusOpened));
                break;
        }
    }

    #endregion
    /// <summary>
    /// Clears the selection in both maps, whichever tab is showing.
    /// </summary>
    public void DeselectComponent()
    {
        componentMap.SelectComponent(null);
        controlMap.SelectComponent(null);
    }
    #region Maps

    /// <summary>
    /// Starts a pan: records the pointer and the active map's position, clears selection and closes
    /// the save view. Pan then moves the map by the pointer's offset from this start.
    /// </summary>
    private void PanDown()
    {
        isPanDown = true;
        panStartPos = currWindowMove;

        if (MainMenuSelected == "Build") {
            mapStartPos = componentMap.transform.localPosition;
        } else if (MainMenuSelected == "Controls") {
            mapStartPos = controlMap.transform.localPosition;
        }

        DeselectComponent();

        if (saveView.isOpen) {
            saveView.Hide(true, TransitionSpeed);
        }
    }

    private void Pan()
    {
        if (isPanDown) {
            if (MainMenuSelected == "Build") {
                componentMap.CancelPan();
                // The map moves by the pointer's offset since PanDown. Start pointer (100,50), map
                // at (0,0) and pointer now at (130,40) give (0,0) - ((100,50) - (130,40)) =
                // (30,-10). The z of both sides is 0, so the map's z is kept.
                componentMap.transform.localPosition = mapStartPos - (panStartPos - (Vector3)currWindowMove);
            } else if (MainMenuSelected == "Controls") {
                controlMap.CancelPan();
                controlMap.transform.localPosition = mapStartPos - (panStartPos - (Vector3)currWindowMove);
            }
            // Moving the double-tap reference along with the pointer means CheckPan measures the
            // next tap from where this pan ended.
            previousDoubleTapPosition = currWindowMove;
        }
    }

    private void PanUp()
    {
        isPanDown = false;
    }

    #endregion

    bool GetBool(int number)
    {
        return (number == 1) ? true : false;
    }

    /// <summary>
    /// Each frame: converts the pointer, then handles input. On mobile, the touch count selects
    /// single-finger pan or grab, two-finger pinch zoom, or a cancel when more fingers touch.
    /// Elsewhere the mouse button does pan or grab and the wheel zooms. Last, while a drag is
    /// active, the grabbed object follows the pointer.
    /// </summary>
    void Update()
    {
        currUIMove = (Vector2)UICamera.camera.ScreenToWorldPoint(ULSInput.mousePosition);
        currWindowMove = (Vector2)WindowCamera.camera.ScreenToWorldPoint(ULSInput.mousePosition);

        // Check for Double Tap or Pinch to Zoom
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (ULSInput.touchCount == 1)
            {
                // A pinch has just become one finger. PanDown rebases the pan on the remaining
                // finger so the map does not jump, then zooming stops.
                if (zooming) {
                    if (isPanDown) {
                        PanDown();
                    }
                    CheckPan(currWindowMove);
                    StopZoom();
                }

                // A press first tries to pan. Only when the hit is not a pan surface does it look
                // for a component to grab.
                if (ULSInput.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (!CheckPan(currWindowMove))
                    {
                        CheckGrab(UICamera.camera.ScreenToWorldPoint(ULSInput.GetTouch(0).position));
                    }
                }
                else if (ULSInput.GetTouch(0).phase == TouchPhase.Moved)
                {
                    CheckMovement();
                    Pan();
                }
                else if (ULSInput.GetTouch(0).phase == TouchPhase.Ended || ULSInput.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    EnableScroll();
                    PanUp();
                    StopZoom();
                }
            }
            else if (ULSInput.touchCount == 2)
            {
                // Distance between the two fingers in window world units, so the ratio between
                // frames does not depend on screen size.
                float pinchDistance = Vector2.Distance(WindowCamera.camera.ScreenToWorldPoint(ULSInput.GetTouch(0).position), WindowCamera.camera.ScreenToWorldPoint(ULSInput.GetTouch(1).position));
                // Both fingers lifting counts as a full release.
                if ((ULSInput.GetTouch(0).phase == TouchPhase.Ended || ULSInput.GetTouch(0).phase == TouchPhase.Canceled) && (ULSInput.GetTouch(1).phase == TouchPhase.Ended || ULSInput.GetTouch(1).phase == TouchPhase.Canceled))
                {
                    EnableScroll();
                    PanUp();
                    StopZoom();
                }
                else if (ULSInput.GetTouch(0).phase == TouchPhase.Began || ULSInput.GetTouch(1).phase == TouchPhase.Began)
                {
                    // A second finger landing cancels any pending grab and releases state. A zoom
                    // starts only when no program is running and the blocker is hidden.
                    if (!BrainManager.Instance.programIsRunning) {
                        if (potentialGrab != null)
                        {
                            CodeComponent cc = potentialGrab.GetComponent<CodeComponent>();
                            if (cc != null)
                            {
                                cc.UnHighlight(true);
                            }
                            
                            ControlComponent controlC = potentialGrab.GetComponent<ControlComponent>();
                            if (controlC != null)
                            {
                                controlC.UnHighlight();
                            }
                        }
                        
                        EnableScroll();
                        PanUp();
                        StopZoom();
                        if (!blocker.gameObject.activeSelf) {
                            CheckPan(currWindowMove);
                            StartZoom();
                            // Baseline for the first ratio, so the zoom does not jump when the
                            // pinch starts.
                            lastPinchDistance = pinchDistance;
                        }
                    }
                }
                else if (zooming)
                {
                    Pan();
                    // The ratio of this frame's distance to the last one: a spread from 200 to 220
                    // scales the map by 1.1.
                    UpdateZoom(pinchDistance / lastPinchDistance);
                    lastPinchDistance = pinchDistance;
                    
                    // Rebases the pan after zooming has moved the map, so the next Pan measures
                    // from the post-zoom position.
                    if (isPanDown)
                    {
                        PanDown();
                    }
                }
            }
            else if (ULSInput.touchCount > 2)
            {
                // Three or more fingers cancel every gesture.
                EnableScroll();
                PanUp();
                StopZoom();
            }
        } else {
            if (ULSInput.GetMouseButtonDown(0)) {
                if (!CheckPan(currWindowMove))
                {
                    CheckGrab(currUIMove);
                }
            }
            else if (ULSInput.GetMouseButton(0))
            {
                CheckMovement();
                Pan();
            }
            else if (ULSInput.GetMouseButtonUp(0))
            {
                EnableScroll();
                PanUp();
                StopZoom();
            } else if (new Rect(0f,0f,1f,1f).Contains(WindowCamera.camera.WorldToViewportPoint(currWindowMove))) {
                float scroll = ULSInput.GetAxis("Mouse ScrollWheel");
                if (scroll != 0f) {
                    GameObject target = null;
                    RaycastHit[] hits;
                    Ray ray = new Ray((Vector3)currWindowMove + WindowCamera.camera.transform.forward * WindowCamera.camera.nearClipPlane, WindowCamera.camera.transform.forward);
                    hits = Physics.RaycastAll(ray);
                    // Hits are ordered with RaycastSorter, and only the first one decides. The
                    // wheel zooms only if that hit's name contains WindowPanButton.
                    System.Array.Sort(hits, new RaycastSorter());
                    bool hitMatched = false;
                    
                    if (hits.Length > 0) {
                        RaycastHit firstHit = hits[0];
                        target = firstHit.transform.gameObject;
                        if (target.name.IndexOf("WindowPanButton") != -1) {
                            hitMatched = true;
                        }
                    }
                    
                    if (hitMatched) {
                        StartZoom();
                        // A wheel value of 0.1 scales the map by 1.1 about the pointer, inside a
                        // single start/stop pair.
                        UpdateZoom(1f + scroll);
                        StopZoom();
                    }
                }
            }
        }

        if (grabFollow)
        {
            // World x of the pullout's right edge: the camera's left edge plus the 160 side column
            // plus the pullout width. For a camera at x 0 with 2048 units of view and a 360
            // pullout, this is -1024 + 160 + 360 = -504.
            float maxScreen = (WindowCamera.transform.position.x - (WindowCamera.ScreenExtents.width * 0.5f)) + 160f + pulloutWidth;
            if (potentialGrab != null)
            {
                // A layer-10 object moves only horizontally and is cloned onto a map once it
                // crosses the pullout edge.
                if (potentialGrab.layer == 10)
                {
                    potentialGrab.transform.position = new Vector3(currUIMove.x, potentialGrab.transform.position.y, potentialGrab.transform.position.z);
                    // Pins y to its value at the press, so only horizontal motion shows.
                    potentialGrab.transform.localPosition = new Vector3(potentialGrab.transform.localPosition.x, potentialOrigin.y, potentialGrab.transform.localPosition.z);
                    
                    if (potentialGrab.transform.position.x > maxScreen)
                    {
                        TweenParms tp = new TweenParms();
                        tp.AutoKill(true);
                        tp.Ease(EaseType.EaseOutCubic);
                        tp.Prop("localPosition", new Vector3(160f + pulloutWidth, potentialGrab.transform.localPosition.y, potentialGrab.transform.localPosition.z));
                        // The original slides to the pullout edge. MoveBack then puts it at x -300
                        // and glides it back to the local position saved in CheckGrab.
                        tp.OnComplete(MoveBack, potentialGrab, new Vector3(-300f, potentialGrab.transform.localPosition.y, potentialGrab.transform.localPosition.z));
                        HOTween.To(potentialGrab.transform, 0.25f, tp);

                        GameObject newGrab = null;
                        
                        CodeComponent cc = potentialGrab.GetComponent<CodeComponent>();
                        if (cc != null)
                        {
                            // The clone comes from the map's prefab table, looked up by the name
                            // of the original's map prefab. It keeps the original's object name
                            // and is registered with the map.
                            CodeComponent newCC = Instantiate(componentMap.codeComponentPrefabsByName[cc.mapPrefab.name]) as CodeComponent;
                            newGrab = newCC.gameObject;
                            newGrab.name = potentialGrab.name;
                            componentMap.AddCodeComponent(newCC);
                            // The main procedure never shows the trash can.
                            if (newCC != componentMap.mainProcedure) {
                                trashCan.Show();
                            }
                        }
                        
                        ControlComponent controlC = potentialGrab.GetComponent<ControlComponent>();
                        if (controlC != null)
                        {
                            ControlComponent newControlC = Instantiate(controlMap.controlComponentPrefabsByName[controlC.mapPrefab.name]) as ControlComponent;
                            newGrab = newControlC.gameObject;
                            newGrab.name = potentialGrab.name;
                            controlMap.AddControlComponent(newControlC);
                            trashCan.Show();
                        }

                        if (newGrab != null)
                        {
                            // The clone appears under the pointer at zero scale and pops to full
                            // size.
                            newGrab.transform.position = new Vector3(currWindowMove.x, currWindowMove.y, potentialGrab.transform.position.z);
                            newGrab.transform.localScale = new Vector3(0f, 0f, 0f);

                            TweenParms tp2 = new TweenParms();
                            tp2.AutoKill(true);
                            tp2.Ease(EaseType.EaseOutBack);
                            tp2.Prop("localScale", new Vector3(1f, 1f, 1f));
                            HOTween.To(newGrab.transform, 0.5f, tp2);

                            // From here on, following and release act on the clone instead of the
                            // palette original.
                            potentialGrab = newGrab;
                        }
                    }
                }
                else if (potentialGrab.layer == 11)
                {
                    // A layer-11 object follows the pointer freely, keeping its grip offset.
                    potentialGrab.transform.position = new Vector3(currWindowMove.x - potentialOffset.x, currWindowMove.y - potentialOffset.y, potentialGrab.transform.position.z);

                    CodeComponent cc = potentialGrab.GetComponent<CodeComponent>();
                    if (cc != null)
                    {
                        // Called on every frame of the drag, so the map can show where the block
                        // would go.
                        componentMap.PreviewPlacement(cc);
                        if (cc != componentMap.mainProcedure) {
                            // Near the trash, and not while zooming, the can opens and the item
                            // highlights to show a drop would delete it.
                            if (!zooming && Vector2.Distance(currWindowMove, trashCan.transform.position) < TrashCan.proximityThreshold)
                            {
                                trashCan.ShowState(TrashCanState.Open);
                                cc.Highlight(true);
                            } else {
                                trashCan.ShowState(TrashCanState.Closed);
                                cc.UnHighlight(true);
                            }
                        }
                    }

                    ControlComponent controlC = potentialGrab.GetComponent<ControlComponent>();
                    if (controlC != null)
                    {
                        controlMap.PreviewPlacement(controlC);
                        if (!zooming && Vector2.Distance(currWindowMove, trashCan.transform.position) < TrashCan.proximityThreshold)
                        {
                            trashCan.ShowState(TrashCanState.Open);
                            controlC.Highlight();
                        } else {
                            trashCan.ShowState(TrashCanState.Closed);
                            controlC.UnHighlight();
                        }
                    }
                }
            }
        }
    }

    private void StartZoom()
    {
        zooming = true;
    }

    /// <summary>
    /// Scales the active map about the pointer. The pointer's offset from the map is multiplied by
    /// the change in scale, so the point under the pointer stays put. Map at (0,0) with scale 1,
    /// pointer at (100,0) and factor 2: the scale clamps to 1.5, so the new position is 100 - 100 *
    /// 1.5 = -50.
    /// </summary>
    private void UpdateZoom(float zoomPercent)
    {
        Transform currentMap = null;
        
        if (MainMenuSelected == "Build") {
            currentMap = componentMap.transform;
        } else if (MainMenuSelected == "Controls") {
            currentMap = controlMap.transform;
        }

        if (currentMap != null) {
            Vector2 center = MapsHolder.transform.InverseTransformPoint(currWindowMove);
            Vector2 offset = center - (Vector2)currentMap.localPosition;
            
            float oldScale = currentMap.localScale.x;
            // Only x is read as the current scale, because x and y are always set to the same
            // value here.
            float newScale = Mathf.Clamp(oldScale * zoomPercent, minZoom, maxZoom);
            float scaleFactor = newScale / oldScale;
            
            currentMap.localScale = new Vector3(newScale, newScale, 1f);
            currentMap.localPosition = center - offset * scaleFactor;
        }
    }

    private void StopZoom()
    {
        zooming = false;
    }

    /// <summary>
    /// Completion callback for a returning palette item. It puts the item at the given start point,
    /// then glides it to the local position CheckGrab saved under its GameObject.
    /// </summary>
    private void MoveBack(TweenEvent e)
    {
        GameObject go = (e.parms as object[])[0] as GameObject;
        Vector3 destination = (Vector3)(e.parms as object[])[1];
        
        go.transform.localPosition = destination;
        
        TweenParms tp = new TweenParms();
        tp.AutoKill(true);
        tp.Ease(EaseType.EaseOutCubic);
        tp.Prop("localPosition", originalPositions[go]);
        HOTween.To(go.transform, 0.25f, tp);
    }

    /// <summary>
    /// Decides whether a pending grab becomes a drag. A layer-11 object starts a drag on any move
    /// over 5 units, a layer-10 object only on a mostly horizontal one. Starting a drag on layer 11
    /// saves the component's world position, detaches it, re-registers it with its map and shows
    /// the trash can.
    /// </summary>
    private void CheckMovement()
    {
        if (checkMove)
        {
            Vector2 dragVec = currUIMove - startMove;
            // For layer 10 items, a drag starts only once it is mostly horizontal: more than 25
            // across while under 40 vertical. Layer 11 items start on any movement over 5. A
            // vertical move over 40 without a start abandons the grab, so the pullout
            // scroll keeps the gesture.
            if ((Mathf.Abs(dragVec.x) > 25f && Mathf.Abs(dragVec.y) < 40f) || potentialGrab.layer == 11)
            {
                if (dragVec.magnitude > 5f) {
                    // Pan and drag are decided once per press: clearing checkMove stops further
                    // checks until the next grab.
                    checkMove = false;
                    DisableScroll();
                    grabFollow = true;
                    if (potentialGrab.layer == 11)
                    {
                        CodeComponent cc = potentialGrab.GetComponent<CodeComponent>();
                        if (cc != null)
                        {
                            // Dictionary.Add throws on a duplicate key, so an older entry is
                            // removed first.
                            if (originalPositions.ContainsKey(cc)) {
                                originalPositions.Remove(cc);
                            }
                            originalPositions.Add(cc, cc.transform.position);
                            // Detached from the block it hung under, so it moves on its own from
                            // here on.
                            cc.DetachFromParent();
                            componentMap.AddCodeComponent(cc);
                            if (cc != componentMap.mainProcedure) {
                                trashCan.Show();
                            }
                        }

                        ControlComponent controlC = potentialGrab.GetComponent<ControlComponent>();
                        if (controlC != null)
                        {
                            if (originalPositions.ContainsKey(controlC)) {
                                originalPositions.Remove(controlC);
                            }
                            originalPositions.Add(controlC, controlC.transform.position);
                            controlMap.AddControlComponent(controlC);
                            trashCan.Show();
                        }
                    }
                }
            }
            else if (Mathf.Abs(dragVec.y) > 40f)
            {
                // A vertical move over 40 without a started drag drops the grab, so the pullout
                // keeps scrolling.
                checkMove = false;
            }
        }
    }

    /// <summary>
    /// Returns true when a hit name contains any of these substrings, marking the hit as UI that
    /// should block panning and grabbing. Matching is by substring, so a name like TabText also
    /// matches Tab.
    /// </summary>
    private bool CheckForOtherHit(string hitName)
    {
        if (hitName.IndexOf("Blocker") != -1)
            return true;

        if (hitName.IndexOf("DialogBackground") != -1)
            return true;

        if (hitName.IndexOf("Knob") != -1)
            return true;

        if (hitName.IndexOf("Stick") != -1)
            return true;

        if (hitName.IndexOf("Header Bar") != -1)
            return true;

        if (hitName.IndexOf("ScrollButton") != -1)
            return true;

        if (hitName.IndexOf("Tab") != -1)
            return true;

        if (hitName.IndexOf("BG") != -1)
            return true;

        return false;
    }

    /// <summary>
    /// Casts a ray from the pointer through WindowCamera and looks only at the first non-trigger
    /// hit. UI names from CheckForOtherHit block the pan. A quick second tap on WindowPanButton
    /// centres both maps instead of panning. Otherwise a pan starts on WindowPanButton, or on any
    /// hit while two or more fingers touch. Returns true when it consumed the press.
    /// </summary>
    private bool CheckPan(Vector2 pos)
    {
        GameObject target = null;
        RaycastHit[] hits;

        // The ray starts at the near clip plane, so objects closer than that plane are never hit.
        Ray ray = new Ray((Vector3)pos + WindowCamera.camera.transform.forward * WindowCamera.camera.nearClipPlane, WindowCamera.camera.transform.forward);
        hits = Physics.RaycastAll(ray);
        System.Array.Sort(hits, new RaycastSorter());

        Debug.DrawRay(ray.origin, ray.direction * 9999, Color.yellow, 10);

        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            target = hit.transform.gameObject;
            
            if (target.collider.isTrigger) continue;

            if (CheckForOtherHit(target.name)) {
                return false;
            }

            if (target.name == "WindowPanButton" && ULSInput.touchCount <= 1) {
                // A second tap within 25 units and 0.66 seconds centres both maps. The time and
                // position are not updated here, so a third quick tap centres again.
                if (Vector2.Distance(currWindowMove, previousDoubleTapPosition) < 25f && Time.time - previousDoubleTapTime < 0.66f) {
                    componentMap.CenterInWindow();
                    controlMap.CenterInWindow();
                    return true;
                }
                
                previousDoubleTapPosition = currWindowMove;
                previousDoubleTapTime = Time.time;
            }

            if (target.name == "WindowPanButton" || ULSInput.touchCount >= 2) {
                PanDown();
                return true;
            }

            // Any other first hit ends the search, so objects behind it are never considered.
            return false;
        }

        return false;
    }

    /// <summary>
    /// Records the press point, then casts through UICamera. Triggers and non-component hits are
    /// skipped, unlike in CheckPan, so the first CodeComponent or ControlComponent behind them is
    /// taken, unless a UI name from CheckForOtherHit comes first. A grabbed object becomes pending,
    /// and its local position is saved for MoveBack.
    /// </summary>
    private void CheckGrab(Vector2 pos)
    {
        // Recorded even when nothing is grabbed. CheckMovement only reads it while checkMove is
        // set.
        startMove = pos;
        GameObject target = null;
        RaycastHit[] hits;
        Ray ray = new Ray((Vector3)pos + UICamera.camera.transform.forward * UICamera.camera.nearClipPlane, UICamera.camera.transform.forward);
        hits = Physics.RaycastAll(ray);
        System.Array.Sort(hits, new RaycastSorter());

        Debug.DrawRay(ray.origin, ray.direction * 9999, Color.red, 10);

        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            target = hit.transform.gameObject;

            if (target.collider.isTrigger)
            {
                continue;
            }

            if (CheckForOtherHit(target.transform.name))
            {
                return;
            }

            if (target.transform.GetComponent<ControlComponent>() != null || target.transform.GetComponent<CodeComponent>() != null)
            {
                checkMove = true;
                potentialOrigin = target.transform.localPosition;
                potentialGrab = target;
                // The offset is measured in window space even though the ray used UICamera,
                // because layer-11 dragging follows currWindowMove.
                potentialOffset = currWindowMove - (Vector2)target.transform.position;

                if (originalPositions.ContainsKey(potentialGrab)) {
                    originalPositions.Remove(potentialGrab);
                }
                originalPositions.Add(potentialGrab, potentialGrab.transform.localPosition);

                DeselectComponent();
                break;
            }
        }
    }

    /// <summary>
    /// Stops the pullout from scrolling while a drag is active, so the gesture moves the item
    /// instead of the list.
    /// </summary>
    private void DisableScroll()
    {
        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "PulloutMenu") {
                child.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Release handler for every press. A layer-10 object dragged but not cloned snaps back. A
    /// dropped layer-11 object either asks for delete confirmation near the trash or snaps into
    /// place. A press that never became a drag selects the component. Then all drag state resets
    /// and pullout scrolling resumes.
    /// </summary>
    private void EnableScroll()
    {
        if (potentialGrab != null)
        {
            if (potentialGrab.layer == 10) {
                if (grabFollow) {
                    potentialGrab.transform.localPosition = potentialOrigin;
                }
            }
            else if (potentialGrab.layer == 11)
            {
                CodeComponent cc = potentialGrab.GetComponent<CodeComponent>();
                ControlComponent controlC = potentialGrab.GetComponent<ControlComponent>();
                
                if (grabFollow)
                {
                    if (cc != null)
                    {
                        // The main procedure can never be deleted; it always takes the snap
                        // branch.
                        if (cc != componentMap.mainProcedure && Vector2.Distance(currWindowMove, trashCan.transform.position) < TrashCan.proximityThreshold) {
                            // Show confirm delete
                            Block(true);

                            // The save view closes so it does not cover the confirmation.
                            if (saveView.isOpen) {
                                saveView.Hide(true, TransitionSpeed);
                            }

                            // The item stays where it was dropped until HandleTrashDialog removes
                            // it or restores it.
                            trashCan.ShowState(TrashCanState.Confirm);
                            componentMap.PreviewDelete(cc);
                            potentialRemoveCodeComponent = cc;
                        } else {
                            // just deselect
                            trashCan.Hide();
                            // Hides the trash and lets the map settle the item at its drop point.
                            componentMap.SnapPlacement(cc);
                        }
                    }
                    
                    if (controlC != null)
                    {
                        if (Vector2.Distance(currWindowMove, trashCan.transform.position) < TrashCan.proximityThreshold) {
                            Block(true);

                            if (saveView.isOpen) {
                                saveView.Hide(true, TransitionSpeed);
                            }

                            trashCan.ShowState(TrashCanState.Confirm);
                            controlMap.PreviewDelete(controlC);
                            potentialRemoveControlComponent = controlC;
                        } else {
                            trashCan.Hide();
                            controlMap.SnapPlacement(controlC);
                        }
                    }
                }
                else {
                    // A tap without a drag selects the component, and tapping anything else clears
                    // the selection.
                    if (cc != null) {
                        componentMap.SelectComponent(cc);
                    } else if (controlC != null) {
                        controlMap.SelectComponent(controlC);
                    } else {
                        DeselectComponent();
                    }
                }
            }
        }

        // Always reset, even after a press that grabbed nothing, so the next press starts clean.
        checkMove = false;
        grabFollow = false;
        potentialGrab = null;

        foreach (Transform child in UICamera.transform.FindChild("Anchor (UpperLeft)"))
        {
            if (child.name == "PulloutMenu") {
                child.FindChild("ScrollButton").GetComponent<tk2dUIScrollableArea>().enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Answers the trash-can confirmation. Yes removes the pending component from its map. No puts
    /// it back at the world position saved when its drag began, previews and snaps it so it
    /// reattaches, and removes the highlight. Either way the can hides and the blocker fades out.
    /// </summary>
    void HandleTrashDialog(tk2dUIItem button)
    {
        if (potentialRemoveCodeComponent != null) {
            if (button == trashCan.yesButton) {
                componentMap.RemoveCodeComponent(potentialRemoveCodeComponent);
                potentialRemoveCodeComponent = null;
            } else {
                // Only component keys hold world positions, which matches setting
                // transform.position here.
                if (originalPositions.ContainsKey(potentialRemoveCodeComponent)) {
                    potentialRemoveCodeComponent.transform.position = originalPositions[potentialRemoveCodeComponent];
                }
                componentMap.PreviewPlacement(potentialRemoveCodeComponent);
                componentMap.SnapPlacement(potentialRemoveCodeComponent);
                potentialRemoveCodeComponent.UnHighlight(true);
                potentialRemoveCodeComponent = null;
            }
        }

        if (potentialRemoveControlComponent != null) {
            if (button == trashCan.yesButton) {
                controlMap.RemoveControlComponent(potentialRemoveControlComponent);
                potentialRemoveControlComponent = null;
            } else {
                if (originalPositions.ContainsKey(potentialRemoveControlComponent)) {
                    potentialRemoveControlComponent.transform.position = originalPositions[potentialRemoveControlComponent];
                }
                controlMap.PreviewPlacement(potentialRemoveControlComponent);
                controlMap.SnapPlacement(potentialRemoveControlComponent);
                potentialRemoveControlComponent.UnHighlight();
                potentialRemoveControlComponent = null;
            }
        }

        trashCan.Hide();

        UnBlock(true);
    }

    /// <summary>
    /// Shows the blocker at its scene colour, fading in if asked. Being active also stops new pinch
    /// zooms in Update.
    /// </summary>
    public void Block(bool animate = false)
    {
        blocker.gameObject.SetActive(true);
        if (animate) {
            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseInOutCubic);
            tp.Prop("color", blockerColor);
            HOTween.To(blocker, TransitionSpeed, tp);
        } else {
            blocker.color = blockerColor;
        }
    }
    /// <summary>
    /// The animated path fades to clear and only deactivates the blocker when the fade completes,
    /// through UnBlockComplete.
    /// </summary>
    public void UnBlock(bool animate = false)
    {
        if (animate) {
            TweenParms tp = new TweenParms();
            tp.AutoKill(true);
            tp.Ease(EaseType.EaseInOutCubic);
            tp.Prop("color", Color.clear);
            tp.OnComplete(UnBlockComplete);
            HOTween.To(blocker, TransitionSpeed, tp);
        } else {
            blocker.color = Color.clear;
            blocker.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Completion callback that reruns UnBlock without animation to set clear and deactivate.
    /// </summary>
    public void UnBlockComplete()
    {
        UnBlock();
    }

    /// <summary>
    /// True when a folder with this name exists under the current user's folder.
    /// </summary>
    public bool ProgramExists(string projectName) {
        string rootDir = currentUserDirectory + "/" + projectName;
        return (Directory.Exists(rootDir));
    }

    /// <summary>
    /// Writes the code and hex as &lt;name&gt;.ino and &lt;name&gt;.hex, replacing earlier copies.
    /// Nothing is written unless the project folder already exists, which Save creates.
    /// </summary>
    public void SaveCompiled(string projectName, string code, string hex)
    {
        string rootDir = currentUserDirectory + "/" + projectName;
        if (Directory.Exists(rootDir)) {
            string inoPath = rootDir + "/" + projectName + ".ino";
            File.WriteAllText(inoPath, code);

            string hexPath = rootDir + "/" + projectName + ".hex";
            File.WriteAllText(hexPath, hex);

            Debug.Log("Save Compiled: " + hexPath);
        }
    }

    public void Save(string projectName)
    {
        // Always save at the center
        componentMap.CenterInWindow();

        // The keys componentMap and controlMap are the ones LoadProgramFromJSON reads back.
        JSONClass data = new JSONClass();
        data["name"] = projectName;
        data["componentMap"] = componentMap.GetSaveData();
        data["controlMap"] = controlMap.GetSaveData();

        string rootDir = currentUserDirectory + "/" + projectName;
        // The first save of a name creates its folder; later saves write into it.
        if (!Directory.Exists(rootDir)) {
            Directory.CreateDirectory(rootDir);
        }

        // Overwrites any earlier text.json for this project.
        string jsonPath = rootDir + "/text.json";
        string jsonString = data.ToString(string.Empty);
        File.WriteAllText(jsonPath, jsonString);

        codeView.titleText.text = projectName;

        saveView.Hide(true, TransitionSpeed);

        // Only sets where a Capture child should write image.png. Nothing is captured in this
        // method.
        Capture capture = base.gameObject.GetComponentInChildren<Capture>();
        if (capture != null)
        {
            capture.path = rootDir + "/image.png";
        }

        // Cleared last, after the file is written, so a failed write leaves the project marked as
        // changed.
        projectHasChanged = false;
    }

    /// <summary>
    /// Signs in a user: records the folder, creates default settings when none exist, then parses
    /// them and opens the library.
    /// </summary>
    public void LoadUser(DirectoryInfo userDirectory)
    {
        currentUserDirectory = userDirectory;

        // The settings file sits in the user's folder and starts with a dot.
        string settingsPath = currentUserDirectory.FullName + "/" + ".user_settings.json";
        if (!File.Exists(settingsPath)) {
            JSONClass data = new JSONClass();
            data["name"] = currentUserDirectory.Name;
            data["color"] = "Blue";
            // Defaults are the folder's name and the color Blue.
            File.WriteAllText(settingsPath, data.ToString(string.Empty));
        }

        string jsonString = File.ReadAllText(settingsPath);
        currentUserSettings = JSONNode.Parse(jsonString);

        ShowLibrary();
    }

    /// <summary>
    /// Opens a project. A folder with text.json is a saved project and keeps its name for the next
    /// save. Otherwise the name is looked up under Examples in Resources and opens as Untitled with
    /// an empty save name, so saving asks for a new name. Any running program is stopped first.
    /// </summary>
    public void LoadProject(DirectoryInfo projectDirectory)
    {
        BrainManager.Instance.StopProgram();

        string projectDir = projectDirectory.FullName;
        string jsonPath = projectDir + "/text.json";
        string hexPath = projectDir + "/" + projectDirectory.Name + ".hex";

        if (File.Exists(jsonPath)) {
            // The hex is loaded before the JSON, so it is set by the time the maps start loading.
            LoadCompiled(hexPath);

            string jsonString = File.ReadAllText(jsonPath);
            saveView.saveName = projectDirectory.Name;
            codeView.titleText.text = projectDirectory.Name;
            LoadProgramFromJSON(jsonString);
        } else {
            hexPath = "Examples/" + projectDirectory.Name + "/" + projectDirectory.Name + ".hex";
            LoadCompiled(hexPath);

            string jsonResourceName = "Examples/" + projectDirectory.Name + "/text";
            TextAsset json = Resources.Load(jsonResourceName) as TextAsset;
            // When no example resource exists, only a warning is logged and the current maps stay
            // unchanged.
            if (json != null) {
                saveView.saveName = string.Empty;
                codeView.titleText.text = "Untitled";
                LoadProgramFromJSON(json.text);
            } else {
                Debug.LogWarning("NOT Found! " + jsonResourceName);
            }
        }
    }

    /// <summary>
    /// Tries compiledPath as a file first, then as a Resources path. If neither exists,
    /// StatusMenu.compiledHex becomes null, clearing any earlier hex.
    /// </summary>
    private void LoadCompiled(string compiledPath)
    {
        string hex = null;
        
        if (File.Exists(compiledPath)) {
            hex = File.ReadAllText(compiledPath);
        } else {
            TextAsset hexAsset = Resources.Load(compiledPath) as TextAsset;
            
            if (hexAsset != null) {
                hex = hexAsset.text;
            }
        }
        
        StatusMenu.compiledHex = hex;
    }

    /// <summary>
    /// Starts loading a parsed project into both maps. Change handlers are removed so components
    /// arriving during the load neither regenerate code nor mark the project changed. The screen is
    /// blocked and the loading bar shown until both maps report completion.
    /// </summary>
    private void LoadProgramFromJSON(string json)
    {
        componentMap.OnChange -= HandleComponentMapChange;
        controlMap.OnChange -= HandleComponentMapChange;

        // Deserialize json
        JSONNode data = JSONNode.Parse(json);
        // Set before ShowSection, so the main-menu items are enabled when the Build tab is
        // painted.
        projectLoaded = true;
        ShowSection("Build");

        loadingBar.SetPercent(0);
        // Both maps report to the same handlers, which merge their progress and wait for both to
        // finish.
        componentMap.OnLoadingProgress += HandleLoadingProgress;
        componentMap.OnLoadingComplete += HandleLoadingComplete;

        controlMap.OnLoadingProgress += HandleLoadingProgress;
        controlMap.OnLoadingComplete += HandleLoadingComplete;

        // Both maps are active during the load. HandleLoadingComplete then leaves only the current
        // tab's map active.
        componentMap.gameObject.SetActive(true);
        controlMap.gameObject.SetActive(true);

        // Load from json
        componentMap.Load(data["componentMap"]);
        controlMap.Load(data["controlMap"]);

        Block(true);

        loadingBar.gameObject.SetActive(true);

        // Solid colour clearing is used while loading. It is switched back to Depth when loading
        // completes.
        UICamera.camera.clearFlags = CameraClearFlags.SolidColor;

    }

    /// <summary>
    /// Combines the two maps' progress, weighted by their component counts. With 30 code and 10
    /// control components at 0.5 and 1.0 loaded, the bar shows 0.5 * 0.75 + 1.0 * 0.25 = 0.625.
    /// </summary>
    void HandleLoadingProgress(object target)
    {
        float totalComponents = componentMap.totalComponents + controlMap.totalComponents;
        float componentShare = (float)componentMap.totalComponents / totalComponents;
        float controlShare = (float)controlMap.totalComponents / totalComponents;
        float percentLoaded = componentMap.percentLoaded * componentShare + controlMap.percentLoaded * controlShare;
        loadingBar.SetPercent(percentLoaded);
    }
    
    /// <summary>
    /// Called once by each map. It does nothing until neither map is still loading.
    /// </summary>
    void HandleLoadingComplete(object target)
    {
        if (componentMap.isLoading == false && controlMap.isLoading == false) {
            componentMap.OnLoadingProgress -= HandleLoadingProgress;
            componentMap.OnLoadingComplete -= HandleLoadingComplete;

            controlMap.OnLoadingProgress -= HandleLoadingProgress;
            controlMap.OnLoadingComplete -= HandleLoadingComplete;
            
            // Only the current tab's map stays active.
            componentMap.gameObject.SetActive(MainMenuSelected == "Build");
            controlMap.gameObject.SetActive(MainMenuSelected == "Controls");

            UnBlock(true);

            loadingBar.gameObject.SetActive(false);

            UICamera.camera.clearFlags = CameraClearFlags.Depth;

            // Handlers are re-attached before the single regeneration below, matching the
            // subscriptions made in Start.
            componentMap.OnChange += HandleComponentMapChange;
            controlMap.OnChange += HandleComponentMapChange;
            
            // Generates the code and sensor types once for the whole loaded project.
            HandleComponentMapChange();

            // Cleared after the call above set it, so a freshly loaded project starts unchanged.
            projectHasChanged = false;
        }
    }
}
