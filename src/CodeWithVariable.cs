/*
 * Builds a dropdown from the component map's variable options before base setup wires it, and
 * refetches them on every refresh.
 */
using UnityEngine;

public class CodeWithVariable : CodeWithDropdown
{
	protected override void CustomizeSettings()
	{
		OptionData[] contextVariables = titleManager.componentMap.GetVariableOptions();
		dropdown = settingsPopup.AddDropdown(contextVariables, 460);

		base.CustomizeSettings();
	}
	
	public override void RefreshSettings()
	{
		dropdown.data = titleManager.componentMap.GetVariableOptions();
		base.RefreshSettings();
	}
}
