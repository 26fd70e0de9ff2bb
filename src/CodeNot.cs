/// <summary>
/// Logic block that emits "!" before its chained logic code, giving "!TRUE" when nothing is
/// attached.
/// </summary>
public class CodeNot : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = "!";
		if(logicConnection != null && logicConnection.attachedConnection != null){
			code += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			code += "TRUE";
		}
		return code;
	}
}
