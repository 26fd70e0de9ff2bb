/// <summary>
/// Emits brain.wait(x);, with x from the block on value connection A, or 0 when nothing is
/// attached.
/// </summary>
public class CodeWait : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string code = "brain.wait(";
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null){
			code += valueConnectionA.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			code += "0";
		}
		code += ");";
		return CodeGenerator.Line(code);
	}
}
