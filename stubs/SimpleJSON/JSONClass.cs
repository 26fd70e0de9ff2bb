// Stand-in for SimpleJSON's JSONClass (a JSON object); keys keep the order they were added in.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONClass : JSONNode
	{
		readonly List<string> keys = new List<string>();
		readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode item;
				if (items.TryGetValue(key, out item))
					return item;
				return base[key];
			}
			set
			{
				if (!items.ContainsKey(key))
					keys.Add(key);
				items[key] = value;
			}
		}

		public override int Count
		{
			get { return keys.Count; }
		}

		public override void Add(string key, JSONNode item)
		{
			this[key] = item;
		}

		internal override string Value
		{
			get { return string.Empty; }
			set { }
		}

		internal override void Write(StringBuilder sb, string indent, string current)
		{
			if (keys.Count == 0)
			{
				sb.Append("{}");
				return;
			}
			string inner = current + indent;
			sb.Append('{');
			for (int i = 0; i < keys.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				if (indent.Length > 0)
					sb.Append('\n').Append(inner);
				WriteString(sb, keys[i]);
				sb.Append(indent.Length > 0 ? ": " : ":");
				items[keys[i]].Write(sb, indent, inner);
			}
			if (indent.Length > 0)
				sb.Append('\n').Append(current);
			sb.Append('}');
		}
	}
}
