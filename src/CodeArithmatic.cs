/*
 * Arithmetic expression block that wraps two value inputs in parentheses, with the operator chosen
 * from four options between them. Nested blocks therefore keep their own grouping.
 */
using SimpleJSON;

public class CodeArithmatic : CodeWithOptionGroup
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[4];
		datas[0].label = "+";
		datas[0].value = ArithmaticOperator.Add;
		datas[1].label = "-";
		datas[1].value = ArithmaticOperator.Subtract;
		datas[2].label = "x";
		datas[2].value = ArithmaticOperator.Multiply;
		// The shown labels x and ÷ map to the * and / operators in the switch below.
		datas[3].label = "÷";
		datas[3].value = ArithmaticOperator.Divide;

		optionGroup = settingsPopup.AddOptionGroup(datas);

		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		string code = "(";
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null){
			code += valueConnectionA.attachedConnection.parentComponent.GenerateCode();
		}

		// A value that matches no case adds no operator. Example: A gives 3, B gives 4 and
		// Multiply is chosen, so the result is "(3 * 4)".
		switch ((ArithmaticOperator)(int)optionGroup.firstSelectedData.value){
			case ArithmaticOperator.Add:
				code += " + ";
				break;
			case ArithmaticOperator.Subtract:
				code += " - ";
				break;
			case ArithmaticOperator.Multiply:
				code += " * ";
				break;
			case ArithmaticOperator.Divide:
				code += " / ";
				break;
		}

		if(valueConnectionB != null && valueConnectionB.attachedConnection != null){
			code += valueConnectionB.attachedConnection.parentComponent.GenerateCode();
		}
		code += ")";

		return code;
	}
}
