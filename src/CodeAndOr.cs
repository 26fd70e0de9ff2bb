/*
 * Logic joiner block that emits the && or || operator picked in its two-option group. After the
 * operator comes the code of whatever block is chained on its logic connection.
 */
using SimpleJSON;

public class CodeAndOr : CodeWithOptionGroup
{
	protected override void CustomizeSettings()
	{
		OptionData[] datas = new OptionData[2];
		datas[0].label = LogicOperator.AND.ToString();
		datas[0].value = LogicOperator.AND;
		datas[1].label = LogicOperator.OR.ToString();
		datas[1].value = LogicOperator.OR;
		optionGroup = settingsPopup.AddOptionGroup(datas);
		base.CustomizeSettings();
	}

	protected override string GenerateComponentCode()
	{
		string code = string.Empty;
		if(optionGroup.firstSelectedData.value.Equals(LogicOperator.OR)){
			code = " || ";
		}
		else{
			code = " && ";
		}

		// A space is added on top of the operator's own padding, so OR chained to a comparison
		// gives " ||  (a > b)".
		if(logicConnection != null && logicConnection.attachedConnection != null){
			code += " " + logicConnection.attachedConnection.parentComponent.GenerateCode();
		}

		return code;
	}
}
