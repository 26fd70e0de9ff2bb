/*
 * Emits brain.note(a, b);, with the two arguments taken from value connections A and B.
 */
using SimpleJSON;

public class CodeNote : CodeComponent
{
	protected override void CustomizeSettings()
	{}

	protected override string GenerateComponentCode()
	{
		string note = "brain.note(";
		if(valueConnectionA != null && valueConnectionA.attachedConnection != null){
			note += valueConnectionA.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			note += "0";
		}

		// Each missing input falls back to 0 on its own, so only A attached to 60 gives
		// brain.note(60, 0);.
		note += ", ";

		if(valueConnectionB != null && valueConnectionB.attachedConnection != null){
			note += valueConnectionB.attachedConnection.parentComponent.GenerateCode();
		}
		else{
			note += "0";
		}

		note += ");";

		return CodeGenerator.Line(note);
	}
}
