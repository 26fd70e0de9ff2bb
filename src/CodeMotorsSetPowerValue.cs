/// <summary>
/// Emits brain.motorsSetPower(x);, taking x from the block on value connection A and using 0 when
/// nothing is attached.
/// </summary>
public class CodeMotorsSetPowerValue : CodeComponent
{
	protected override string GenerateComponentCode()
	{
		string code = "brain.motorsSetPower(";
		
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
