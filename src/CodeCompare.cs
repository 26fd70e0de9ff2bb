/*
 * Comparison block that emits "(A op B)" using one of five relational operators chosen in its
 * option group. It then appends any block chained on its logic connection, so comparisons can be
 * joined by and/or blocks or closing parentheses.
 */
using SimpleJSON;

public class CodeCompare : CodeWithOptionGroup
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[5];
		datas[0].label = "<";
		datas[0].value = ComparisonOperator.LessThan;
		datas[1].label = ">";
		datas[1].value = ComparisonOperator.GreaterThan;
		datas[2].label = "<=";
		datas[2].value = ComparisonOperator.LessThanOrEqual;
		datas[3].label = ">=";
		datas[3].value = ComparisonOperator.GreaterThanOrEqual;
		datas[4].label = "==";
		datas[4].value = ComparisonOperator.Equal;

		optionGroup = settingsPopup.AddOptionGroup(datas);

		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		string code = "(";
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null){
			code += valueConnectionA.attachedConnection.parentComponent.GenerateCode();
		}

		// The stored value is compared as an int against each enum member; a value matching no
		// case leaves no operator between A and B.
		switch ((int)optionGroup.firstSelectedData.value){
			case (int)ComparisonOperator.Equal:
				code += " == ";
				break;
			case (int)ComparisonOperator.GreaterThan:
				code += " > ";
				break;
			case (int)ComparisonOperator.GreaterThanOrEqual:
				code += " >= ";
				break;
			case (int)ComparisonOperator.LessThan:
				code += " < ";
				break;
			case (int)ComparisonOperator.LessThanOrEqual:
				code += " <= ";
				break;
		}

		if(valueConnectionB != null && valueConnectionB.attachedConnection != null){
			code += valueConnectionB.attachedConnection.parentComponent.GenerateCode();
		}
		code += ")";

		// Appended with no separator, because an AND block supplies its own spacing: "(x < 5) &&
		// ...".
		if(logicConnection != null && logicConnection.attachedConnection != null){
			code += logicConnection.attachedConnection.parentComponent.GenerateCode();
		}

		return code;
	}
}
