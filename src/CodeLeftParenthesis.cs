/// <summary>
/// Logic block that emits "(" followed directly by the code of the block chained on its logic
/// connection.
/// </summary>
public class CodeLeftParenthesis : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = "(";
		if(logicConnection != null && logicConnection.attachedConnection != null){
			code += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}
		return code;
	}
}
