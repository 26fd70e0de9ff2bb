/*
 * Horizontal slider whose Setup must run first: it finds the child sprites, colours them, hooks
 * the knob's press and release events and sets the value to 1. While the knob is held, Update
 * shifts it by the manager's currWindowMove change since the press, clamps it to the track and
 * turns its position into percent. Every percent assignment clamps the value, fires
 * OnChangeCallback on change and redraws the knob, fill and text. IntValue maps percent to 0–100
 * or to -90–90.
 */
using UnityEngine;

public class Slider : MonoBehaviour
{
# region Cross Method Helper Variables for speed

    /// <summary>
    /// Knob local x limits, where percent 0 sits at 66 and 1 at 529, a span of 463 units.
    /// </summary>
    private const int leftX = 66;
    private const int rightX = 529;

    public enum ValueType 
    {
        Percent,
        Degrees,
    }

    // scene references
    private TitleUIManager manager;
    
    // helper variables
    private bool knobDrag = false;
    
    /// <summary>
    /// Pointer offset and knob world position captured at press; Update applies the pointer's later
    /// movement to this knob position.
    /// </summary>
    private Vector2 windowStart = Vector2.zero;
    private Vector3 knobStart = Vector3.zero;

    // visual references
    private tk2dClippedSprite fill;
    private tk2dUIItem knob;
    private tk2dTextMesh textBoxMesh;

    // data references
    public ValueType _valueType = ValueType.Percent;
    private ColorSet _colorSet = ColorSet.White;

    // data variables
    private float _percent = 0F;
# endregion

# region Properties
    public float percent
    {
        get { return _percent; }
        set 
        {
            if (_percent != value)
            {
                // The check uses the raw value, so assigning 1.5 while at 1 still counts as a
                // change and fires the callback.
                _percent = Mathf.Clamp01(value);

                if (OnChangeCallback != null)
                { OnChangeCallback(this); }
            }

            // Runs even without a change, so any assignment resyncs knob, fill and text.
            AdjustAppearance();
        }
    }

# endregion

    // properties

    public delegate void ChangeCallback(Slider slider);
    public ChangeCallback OnChangeCallback { get; set; } 

    public void Setup(ValueType valueType, ColorSet colorSet)
    {
        _valueType = valueType;
        _colorSet = colorSet;

        // setup scene references
        manager = Object.FindObjectOfType(typeof(TitleUIManager)) as TitleUIManager;

        // setup visual references
        fill = base.transform.Find("Base/Fill").GetComponent<tk2dClippedSprite>();
        knob = base.transform.Find("Knob").GetComponent<tk2dUIItem>();
        knob.OnDownUIItem += HandleDown; 
        knob.OnReleaseUIItem += HandleUp;
        // Fill starts fully clipped until percent is first assigned.
        fill.ClipRect = new Rect(0,0,0,1);
        textBoxMesh = base.transform.Find("TextBox/Text").GetComponent<tk2dTextMesh>();

        // setup visual sytle
        fill.color = Colors.GetColor(_colorSet, ColorShade.Medium);
        knob.transform.GetComponent<tk2dBaseSprite>().color = Colors.GetColor(_colorSet, ColorShade.Darker);
        knob.transform.Find("Border").GetComponent<tk2dBaseSprite>().color = Colors.GetColor(_colorSet, ColorShade.Medium);

        // setup initial value
        percent = 1F;
    }

    void HandleDown(tk2dUIItem clickedItem)
    {
        knobStart = knob.transform.position;
        windowStart = manager.currWindowMove;
        knobDrag = true;
    }

    void HandleUp(tk2dUIItem clickedItem)
    { knobDrag = false; }

    void Update()
    {
        if (knobDrag)
        {
            Vector2 moveDelta = manager.currWindowMove - windowStart;
            knob.transform.position = knobStart + new Vector3(moveDelta.x, 0, 0);

            // Clamping happens in local space after the world move, keeping the knob on the track.
            float posX = knob.transform.localPosition.x;
            if(posX < leftX)
            { posX = leftX; }
            if(posX > rightX)
            { posX = rightX; }

            knob.transform.localPosition = new Vector3(posX, knob.transform.localPosition.y, knob.transform.localPosition.z);

            // For example, local x 297.5 gives (297.5 - 66) / 463 = 0.5.
            percent = (knob.transform.localPosition.x - leftX) / (rightX - leftX);
        }
    }

    void AdjustAppearance()
    {
        // Inverse of the drag mapping: percent 0.5 puts the knob at 297.5 and shows half the fill.
        knob.transform.localPosition = new Vector3(leftX + (rightX - leftX) * _percent, knob.transform.localPosition.y, knob.transform.localPosition.z);
        fill.ClipRect = new Rect(0, 0, _percent, 1);

        // fill textbox
        string valueString = string.Empty;
        if (_valueType == ValueType.Percent)
        { valueString = IntValue().ToString() + "%"; }
        if (_valueType == ValueType.Degrees)
        { valueString = IntValue().ToString(); }
        if (textBoxMesh)
        { textBoxMesh.text = valueString; }
    }

    public int IntValue()
    {
        if (_valueType == ValueType.Percent)
        { return Mathf.RoundToInt(_percent * 100); }
        // Degrees map 0 to -90, 0.5 to 0 and 1 to 90.
        if (_valueType == ValueType.Degrees)
        { return Mathf.RoundToInt(_percent * 180) - 90; }

        return 0;
    }
}
