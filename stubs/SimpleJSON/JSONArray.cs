// Stand-in for SimpleJSON's JSONArray; setting an index past the end appends.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get
			{
				if (index >= 0 && index < items.Count)
					return items[index];
				// Detached: assigning through it adds nothing; SimpleJSON's appends to the array.
				return base[index];
			}
			set
			{
				if (index >= 0 && index < items.Count)
					items[index] = value;
				else
					items.Add(value);
			}
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override void Add(JSONNode item)
		{
			items.Add(item);
		}

		public override void Add(string key, JSONNode item)
		{
			items.Add(item);
		}

		internal override string Value
		{
			get { return string.Empty; }
			set { }
		}

		// Yields each element as a JSONNode.
		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override void Write(StringBuilder sb, string indent, string current)
		{
			if (items.Count == 0)
			{
				sb.Append("[]");
				return;
			}
			string inner = current + indent;
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				if (indent.Length > 0)
					sb.Append('\n').Append(inner);
				items[i].Write(sb, indent, inner);
			}
			if (indent.Length > 0)
				sb.Append('\n').Append(current);
			sb.Append(']');
		}
	}
}
