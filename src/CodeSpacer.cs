/// <summary>
/// Block with no settings whose generated code is an empty string.
/// </summary>
public class CodeSpacer : CodeComponent
{
	protected override void CustomizeSettings()
	{
	}

	protected override string GenerateComponentCode()
	{
		return string.Empty;
	}
}
