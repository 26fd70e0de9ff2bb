/*
 * Drives a slide-out panel that shows a block of code in a scroll area and copies that code to the
 * clipboard when its button is clicked. SetCode stores the text and fills the text mesh. Every
 * size change, whether immediate or tweened through Resize, goes through UpdateSize, which works
 * out the scroll area, background, mask, scrollbar and thumb sizes from totalHeight. Show and Hide
 * slide the pullout along x and scale the arrow. When animated, they disable the title screen's
 * inputs, and their completion callbacks call the same method again without animation to set the
 * final state and turn input back on.
 */
using UnityEngine;
using Holoville.HOTween;


public class CodeView : MonoBehaviour {

    public TitleUIManager   titleManager;
    public Transform        pullout;
    public tk2dSprite       arrowSprite;
    public tk2dSlicedSprite borderSprite;
    public tk2dUIItem       copyButton;
    public tk2dTextMesh     titleText;
    public tk2dUIScrollableArea     scrollArea;
    public tk2dSlicedSprite         scrollBackground;
    public tk2dTextMesh             codeText;
    public tk2dUIMask               scrollTopMask;
    public tk2dUIMask               scrollBottomMask;
    public tk2dUIScrollbar          scrollbar;
    public tk2dSlicedSprite         scrollThumbSprite;

    /// <summary>
    /// Panel height in units. It is public because Resize tweens it by the field name string
    /// "totalHeight", so renaming it would stop animated resizing.
    /// </summary>
    public int totalHeight  =   1416;

    /// <summary>
    /// Set true at the start of Show and cleared only by a non-animated Hide. The animated hide
    /// reaches that through HideComplete, so the flag stays true while the panel slides out.
    /// </summary>
    private bool    _isOpen = false;
    public bool     isOpen {
        get { return _isOpen;}
    }


    /// <summary>
    /// Kept apart from the text mesh so the copy button puts on the clipboard exactly the string
    /// last passed to SetCode.
    /// </summary>
    private     string  _code   =   string.Empty;


    // Use this for initialization
    void Start () {

        UpdateSize();    

        copyButton.OnClick += HandleCopyClick;

    }


    void HandleCopyClick ()
    {
        UniPasteBoard.SetClipBoardString(_code);
    }


    public void SetCode(string codeString) {

        _code           =   codeString;

        codeText.text   =   codeString;
        // Applies the new text to the mesh before the sizes are worked out again from it.
        codeText.Commit();

        UpdateSize();

    }

    public void Resize (int height, bool animate = false, float transitionSpeed = 0.5f) {
        
        if (animate) {
            // Tweens totalHeight itself and calls UpdateSize on each tween step, so every layout
            // piece follows the height frame by frame.
            HOTween.To(this, transitionSpeed, new TweenParms().Prop("totalHeight", height).OnUpdate(UpdateSize).AutoKill(true).Ease(EaseType.EaseOutCubic));
        } else {
            totalHeight = height;
            UpdateSize();
        }
        
    }
    

    public void UpdateSize () {

        scrollArea.ContentLength    =   codeText.GetEstimatedMeshBoundsForString(codeText.text).size.y;

        borderSprite.dimensions     =   new Vector2 (borderSprite.dimensions.x, totalHeight);

        scrollArea.VisibleAreaLength                            =   totalHeight - 132;

        scrollBackground.dimensions                             =   new Vector2 (scrollBackground.dimensions.x, totalHeight - 132);
        scrollBottomMask.gameObject.transform.localPosition     =   new Vector3 (scrollBottomMask.gameObject.transform.localPosition.x, totalHeight, scrollBottomMask.gameObject.transform.localPosition.z);
        scrollbar.scrollBarLength   =   (totalHeight - 212);
        // The thumb runs from 65 up to the full bar length in proportion to how much of the
        // content is visible. With totalHeight 1416 the visible length is 1284 and the bar is
        // 1204, so content 2000 long gives 1 - 716/2000 = 0.642 and a thumb of 65 + 0.642 × 1139 ≈
        // 796. Content shorter than the view clamps to the full 1204.
        scrollbar.thumbLength       =   65 + (1 - Mathf.Clamp01(((scrollArea.ContentLength - scrollArea.VisibleAreaLength) / scrollArea.ContentLength))) * (scrollbar.scrollBarLength - 65);
        scrollThumbSprite.dimensions    =   new Vector2 (scrollThumbSprite.dimensions.x, scrollbar.thumbLength);

    }


    /// <summary>
    /// Shows the panel
    /// </summary>
    public void Show (bool animate = false, float transitionSpeed = 0.5f, float delay = 0) {

        _isOpen =   true;

        Vector3 pulloutPosition      =   new Vector3 (0f, pullout.localPosition.y, pullout.localPosition.z);
        Vector3 arrowScale          =   Vector3.one;       

        gameObject.SetActive(true);

        if (animate) {

            titleManager.DisableInputs();

            // The arrow grows over the second half of the slide, starting half a transition after
            // the pullout, so both finish together.
            HOTween.To(arrowSprite, transitionSpeed / 2f, new TweenParms().Prop("scale", arrowScale).Delay(delay + transitionSpeed / 2f).AutoKill(true).Ease(EaseType.EaseOutCubic));
            HOTween.To(pullout, transitionSpeed, new TweenParms().Prop("localPosition", pulloutPosition).Delay(delay).AutoKill(true).Ease(EaseType.EaseOutCubic).OnComplete(ShowComplete) );
        
        } else {

            pullout.localPosition   =   pulloutPosition;
            arrowSprite.scale       =   arrowScale;

            titleManager.EnableInputs();

        }

    }

    /// <summary>
    /// Show Complete
    /// </summary>
    void ShowComplete () {
        Show();
    }


    /// <summary>
    /// Hides the Panel
    /// </summary>
    public void Hide (bool animate = false, float transitionSpeed = 0.5f) {

        Vector3 pulloutPosition      =   new Vector3 (650f, pullout.localPosition.y, pullout.localPosition.z);
        Vector3 arrowScale          =   Vector3.zero;      

        if (animate) {

            titleManager.DisableInputs();

            // The arrow shrinks during the first half of the slide-out, with no delay.
            HOTween.To(arrowSprite, transitionSpeed / 2f, new TweenParms().Prop("scale", arrowScale).AutoKill(true).Ease(EaseType.EaseOutCubic));
            HOTween.To(pullout, transitionSpeed, new TweenParms().Prop("localPosition", pulloutPosition).AutoKill(true).Ease(EaseType.EaseOutCubic).OnComplete(HideComplete) );

        } else {

            pullout.localPosition   =   pulloutPosition;
            arrowSprite.scale       =   arrowScale;

            // This is the only place the panel is deactivated, so the animated path keeps the
            // object active until HideComplete runs.
            gameObject.SetActive(false);
            _isOpen                 =   false;
            
            titleManager.EnableInputs();

        }
        
    }


    void HideComplete () {
        Hide();
    }

}
