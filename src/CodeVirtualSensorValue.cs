/// <summary>
/// Value block that emits brain.controlValue(n) for the dropdown's selected value.
/// </summary>
public class CodeVirtualSensorValue : CodeWithControl
{
	protected override string GenerateComponentCode()
	{
		return "brain.controlValue(" + dropdown.selectedData.value + ")";
	}
}
