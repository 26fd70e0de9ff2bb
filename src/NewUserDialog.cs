/*
 * Prepares a new-user form: a letters-only name field, an error label and a five-colour dropdown;
 * Reset returns them to empty with Orange selected.
 */
using UnityEngine;

public class NewUserDialog : MonoBehaviour
{
	public TextEntry nameEntry;
	public tk2dTextMesh nameError;
	public Dropdown colorDropdown;
	public tk2dUIItem yesButton;
	public tk2dUIItem noButton;

	void Awake()
	{
		nameEntry.Setup(TextEntry.CharacterSet.Alpha, "NAME", string.Empty, 460, string.Empty);
		nameError.text = string.Empty;

        colorDropdown.Setup(new OptionData[] {
			new OptionData {label = "Orange", value = "Orange"},
			new OptionData {label = "Red", value = "Red"},
			new OptionData {label = "Blue", value = "Blue"},
			new OptionData {label = "Green", value = "Green" },
			new OptionData {label = "Pink", value = "Pink" }
		}, 460, ColorSet.Grey);
	}

	/// <summary>
	/// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
	/// added or reset.
	/// </summary>
	public void Reset()
	{
		nameEntry.RemoveFocus();
		nameEntry.textValue = string.Empty;
		nameError.text = string.Empty;
        colorDropdown.SelectItemWithValue("Orange");
	}
}
