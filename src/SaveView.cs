/*
 * Runs a slide-out save panel whose content strip holds two pages: a save page showing the current
 * project name, and a save-as page with a name entry. One click handler saves through
 * TitleUIManager, checks new names against existing projects and slides the strip between pages.
 * Show and Hide slide the whole pullout in or out. An animated call disables title inputs, then
 * finishes by calling itself again without animation, which snaps the final pose and enables
 * inputs.
 */
using UnityEngine;
using Holoville.HOTween;

public class SaveView : MonoBehaviour {

    public TitleUIManager titleManager;

    public Transform pullout;
    public tk2dSprite arrowSprite;
    public Transform content;
    public tk2dTextMesh projectTitle;

    public tk2dUIItem saveSaveButton;
    public tk2dUIItem saveSaveAsButton;

    public TextEntry nameEntry;

    public GameObject saveAsSaveDisabledButton;
    public tk2dUIItem saveAsSaveButton;
    public tk2dUIItem saveAsCancelButton;

    [HideInInspector]
    public string saveName = string.Empty;

    /// <summary>
    /// Set true at the start of Show, but set false only when Hide snaps to its end, so it stays
    /// true while the hide tween runs.
    /// </summary>
    private bool _isOpen = false;

    public bool isOpen { get { return _isOpen; } }

    // Use this for initialization
    void Start ()
    {
        // All four buttons share one handler, which tells them apart by comparing the clicked
        // item.
        saveSaveButton.OnClickUIItem += HandleOnClickUIItem;
        saveSaveAsButton.OnClickUIItem += HandleOnClickUIItem;
        saveAsSaveButton.OnClickUIItem += HandleOnClickUIItem;
        saveAsCancelButton.OnClickUIItem += HandleOnClickUIItem;

        AdjustSaveButton();
        // Places the strip on the save page at x = 0 without animation before any Show.
        GotoSave(false);
    }

    // Update is called once per frame
    void Update ()
    {
        // Rechecked every frame so the enabled save-as button appears as soon as a character is
        // typed.
        AdjustSaveButton();
    }

    void HandleOnClickUIItem (tk2dUIItem clickedItem)
    {
        if (clickedItem == saveSaveButton)
        {
            titleManager.Save(saveName);
        }
        else if (clickedItem == saveSaveAsButton)
        {
            GotoSaveAs(true);
        }
        else if (clickedItem == saveAsSaveButton)
        {
            if (nameEntry.textValue.Length > 0)
            {
                // An existing name is rejected with a dialog and saveName stays unchanged. Only a
                // new name is adopted and saved.
                if (titleManager.ProgramExists(nameEntry.textValue))
                {
                    string[] buttonNames = { "Continue-Continue" };
                    ULSUIManager.ShowDialog("There is already a project with this name. Please choose another name.", buttonNames, false);
                }
                else
                {
                    saveName = nameEntry.textValue;
                    titleManager.Save(saveName);
                }
            }
        }
        else if (clickedItem == saveAsCancelButton)
        {
            // With an earlier name, Cancel returns to the save page; with none, there is no save
            // page to go back to, so the pullout hides.
            if (saveName != string.Empty && saveName.Length > 0)
            {
                GotoSave(true);
            }
            else
            {
                Hide(true);
            }
        }
    }

    public void GotoSave (bool animate)
    {
        // Only x moves: the save page sits at x = 0 and the save-as page at x = -600.
        Vector3 savePosition = content.localPosition;
        savePosition.x = 0;

        projectTitle.text = saveName;

        if (animate)
        {
            HOTween.To(content, 0.33f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", savePosition) );
        }
        else
        {
            content.localPosition = savePosition;
        }
    }

    public void GotoSaveAs (bool animate)
    {
        Vector3 saveAsPosition = content.localPosition;
        saveAsPosition.x = -600;

        // Cleared on every entry, so the save-as page never opens holding an earlier name.
        nameEntry.textInput.Text = string.Empty;

        if (animate)
        {
            HOTween.To(content, 0.33f, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", saveAsPosition) );
        }
        else
        {
            content.localPosition = saveAsPosition;
        }
    }

    void AdjustSaveButton ()
    {
        // Exactly one of the pair is active: a typed name of length 3 shows the real button,
        // length 0 shows the disabled one.
        saveAsSaveButton.gameObject.SetActive(nameEntry.textValue.Length > 0);
        saveAsSaveDisabledButton.gameObject.SetActive(nameEntry.textValue.Length == 0);
    }

    public void Show (bool animate = false, float transitionSpeed = 0.33f, float delay = 0)
    {
        if (saveName != string.Empty && saveName.Length > 0)
        {
            GotoSave(false);
        }
        else
        {
            GotoSaveAs(false);
        }

        _isOpen = true;
        Vector3 showPosition = new Vector3(0, pullout.transform.localPosition.y, pullout.transform.localPosition.z);
        Vector3 arrowScale = Vector3.one;

        gameObject.SetActive(true);

        if (animate)
        {
            titleManager.DisableInputs();

            // The arrow grows in the second half. With defaults (0.33 s, delay 0) it starts at
            // 0.165 s and ends with the pullout.
            HOTween.To(arrowSprite, transitionSpeed / 2, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("scale", arrowScale).Delay(delay + (transitionSpeed / 2))); 
            // ShowComplete reruns Show without animation, snapping the pose and re-enabling the
            // inputs disabled above.
            HOTween.To(pullout.transform, transitionSpeed, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", showPosition).Delay(delay).OnComplete(ShowComplete) );
        }
        else
        {
            pullout.transform.localPosition = showPosition;
            arrowSprite.scale = arrowScale;

            titleManager.EnableInputs();
        }
    }

    private void ShowComplete ()
    {
        Show(false, 0, 0);
    }

    public void Hide (bool animate = false, float transitionSpeed = 0.33f)
    {
        Vector3 hidePosition = new Vector3(650, pullout.transform.localPosition.y, pullout.transform.localPosition.z);
        Vector3 arrowScale = Vector3.zero;

        if (animate)
        {
            titleManager.DisableInputs();

            // The arrow shrinks over the first half. The object is deactivated only afterwards, in
            // HideComplete.
            HOTween.To(arrowSprite, transitionSpeed / 2, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("scale", arrowScale)); 
            HOTween.To(pullout.transform, transitionSpeed, new TweenParms().AutoKill(true).Ease(EaseType.EaseOutCubic).Prop("localPosition", hidePosition).OnComplete(HideComplete) );
        }
        else
        {
            pullout.transform.localPosition = hidePosition;
            arrowSprite.scale = arrowScale;
            gameObject.SetActive(false);
            _isOpen = false;

            titleManager.EnableInputs();
        }
    }

    private void HideComplete ()
    {
        Hide(false, 0);
    }

}
