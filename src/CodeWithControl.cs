/*
 * Builds a dropdown from the title manager's control options before base setup wires it, and
 * refetches them on every refresh.
 */
using UnityEngine;

public class CodeWithControl : CodeWithDropdown
{
	protected override void CustomizeSettings()
	{
		OptionData[] contextControls = titleManager.controlMap.GetControlOptions();
		dropdown = settingsPopup.AddDropdown(contextControls, 460);

		base.CustomizeSettings();
	}

	public override void RefreshSettings()
	{
		dropdown.data = titleManager.controlMap.GetControlOptions();
		base.RefreshSettings();
	}
}
