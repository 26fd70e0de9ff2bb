using UnityEngine;
using System.Text.RegularExpressions;

public class TextEntry : MonoBehaviour 
{
    public enum CharacterSet 
    {
        AllCharacters,
        AlphaNumeric,
        Alpha,
        Numeric,
        Percent
    }

    // visual references
    // set in inspector
    public tk2dTextMesh labelMesh;
    public tk2dUITextInput textInput;
    public tk2dSlicedSprite inputBackground;

    // data variables
    // set in inspector
    public bool forceUpperCase = false;
    public bool allowSpaces = false;
    public CharacterSet allowCharacters = CharacterSet.AllCharacters;

    // variables
    private string _emptyText = string.Empty;
    private string _defaultText = string.Empty;

    // used to detect changes in text to trigger changecallback
    private string previousText = string.Empty;

    // properties
    public delegate void ChangeCallback(TextEntry textEntry);
    public ChangeCallback OnChangeCallback { get; set; } 
    public string textValue 
    { get { return textInput.Text; } 
      set 
        {
            textInput.Text = value;
            ConstrainText();
        }  
    }

    // looking for changes in text. can't seem to find an event for this.
    void LateUpdate()
	{
        // this is how we can find out when text has changed
        if (textInput.Text != previousText)
        { ConstrainText(); }

        // While unfocused it re-filters every frame, which also fires OnChangeCallback every
        // frame.
        if (!textInput.IsFocus)
        { ConstrainText(); }

        previousText = textInput.Text;
	}

    /// <summary>
    /// Width also sizes the collider and caps field length at width - 60; with the default 460 that
    /// is 400.
    /// </summary>
    public void Setup(CharacterSet characterSet, string emptyText, string defaultText = "", int width = 460, string labelText = "")
    {
        allowCharacters = characterSet;
        _emptyText = emptyText;
        _defaultText = defaultText;

        if(labelMesh != null)
        {
            labelMesh.text = labelText;
        }

        inputBackground.dimensions = new Vector2(width, inputBackground.dimensions.y);

        BoxCollider inputCollider = textInput.transform.GetComponent<BoxCollider>();
        inputCollider.size = new Vector3(width, inputCollider.size.y, inputCollider.size.z);
        // Collider is centred half a width right of the background's position, so the touch area
        // spans the background's width.
        inputCollider.center = new Vector3(inputBackground.transform.localPosition.x + width / 2, 
                                           inputCollider.center.y, 
                                           inputCollider.center.z);

        textInput.emptyDisplayText = _emptyText;
        textInput.fieldLength = width - 60;
        textInput.Text = _defaultText;

        ConstrainText();
    }

    public void RemoveFocus()
    {
        textInput.SetFocus(false);
        ConstrainText();
    }

    private void ConstrainText()
    {
        // An emptied field falls back to the default text only once focus is lost, so the user can
        // clear it while typing.
        if (!textInput.IsFocus && textInput.Text.Length == 0)
        { textInput.Text = _defaultText; }

        string strippedString = textInput.Text;

        if (!allowSpaces)
        { strippedString = strippedString.Replace(" ", string.Empty); }

        if (forceUpperCase)
        { strippedString = strippedString.ToUpper(); }

        switch (allowCharacters)
        {
            case CharacterSet.Alpha:
                strippedString = Regex.Replace(strippedString, "[^a-zA-Z ]", string.Empty);
                break;

            case (CharacterSet.Numeric):
                // remove illegal numeric chars
                strippedString = Regex.Replace(strippedString, "[^0-9 .-]", string.Empty);
                
                // there shoud be at most one negative numeral and it should be the first characer
                while (strippedString.LastIndexOf("-") > 0)
                { strippedString = strippedString.Remove(strippedString.LastIndexOf("-"), 1); }

                // there should be at most one decimal point
                while (strippedString.LastIndexOf(".") > 0 && strippedString.LastIndexOf(".") != strippedString.IndexOf("."))
                { strippedString = strippedString.Remove(strippedString.LastIndexOf("."), 1); }
 
                // trailing . -> .0
                if (!textInput.IsFocus && strippedString.Length > 0 && strippedString[strippedString.Length-1] == '.')
                { strippedString += '0'; }

                // preceding . -> 0.
                if (strippedString.IndexOf(".") == 0)
                { strippedString = "0" + strippedString; }

                // -. -> -0.
                if (strippedString.Length > 1 && strippedString.Substring(0, 2) == "-.")
                { strippedString = "-0" + strippedString.Substring(1); }

                // remove leading 0's that don't preceed a . 
                while (strippedString.Length > 2 && strippedString[0] == '-' && strippedString[1] == '0' && strippedString[2] != '.')
                { strippedString = strippedString.Remove(1, 1); }
                // Example: "007" becomes "7" and "00.5" becomes "0.5".
                while (strippedString.Length > 1 && strippedString[0] == '0' && strippedString[1] != '.')
                { strippedString = strippedString.Remove(0, 1); }
                break;

            case CharacterSet.Percent:
                strippedString = Regex.Replace(strippedString, "[^0-9 ]", string.Empty);
                // Empty input gives 0, so an empty field shows "0%"; values above 100 are clamped,
                // e.g. "250" becomes "100%", and so is a run of digits too long for an int.
                int percent = (strippedString.Length > 0 ? (int)Mathf.Clamp(float.Parse(strippedString), 0, 100) : 0);
                percent = Mathf.Clamp(percent, 0, 100);
                strippedString = percent + "%";
                break;

            case (CharacterSet.AlphaNumeric):
                // Able to type in alpha or alphanumeric
                string firstChar = strippedString.Length > 0 ? strippedString.Substring(0, 1) : string.Empty;
                string allButfirstChar = strippedString.Length > 1 ? strippedString.Substring(1) : string.Empty;

                // The first character must be a letter or space, later ones may also be digits, so
                // "9a1" becomes "a1".
                strippedString = Regex.Replace(firstChar, "[^a-zA-Z ]", string.Empty) + Regex.Replace(allButfirstChar, "[^a-zA-Z0-9 ]", string.Empty);
                break;
        }

        // Written back even when unchanged, and the callback fires on every call, not just on
        // actual edits.
        textInput.Text = strippedString;

        if (OnChangeCallback != null)
        { OnChangeCallback(this); }
    }
}
