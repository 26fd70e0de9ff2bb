/// <summary>
/// Emits brain.motorsOnFor(x);, where x is the code of the block on value connection A, or 0 when
/// nothing is attached.
/// </summary>
public class CodeMotorsOnFor : CodeComponent
{
	protected override void CustomizeSettings()
	{}
	
	protected override string GenerateComponentCode()
	{
		string code = "brain.motorsOnFor(";
		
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
