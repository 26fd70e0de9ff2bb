/// <summary>
/// Emits brain.SVDelay(x);, with x the code of the block on value connection A, defaulting to 0.
/// </summary>
public class CodeSVDelay : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		string code = "brain.SVDelay(";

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
