// Stand-in for SimpleJSON's scalar node: every scalar is kept as a string and written quoted.
using System.Text;

namespace SimpleJSON
{
	internal class JSONData : JSONNode
	{
		string value;

		internal JSONData(string value)
		{
			this.value = value;
		}

		internal override string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		internal override void Write(StringBuilder sb, string indent, string current)
		{
			WriteString(sb, value);
		}
	}
}
