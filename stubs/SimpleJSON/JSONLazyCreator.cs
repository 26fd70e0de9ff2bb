// Stand-in for SimpleJSON's node for a missing key: it equals null until something is assigned
// through it, and then it creates the key in its parent (so `node["a"]["b"] = "v"` works).
using System.Text;

namespace SimpleJSON
{
	internal class JSONLazyCreator : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;
		JSONNode made;

		internal JSONLazyCreator(JSONNode parent, string key)
		{
			this.parent = parent;
			this.key = key;
		}

		internal bool IsEmpty
		{
			get { return made is null; }
		}

		void Attach(JSONNode node)
		{
			made = node;
			if (!(parent is null))
				parent[key] = node;
		}

		T Make<T>() where T : JSONNode, new()
		{
			T node = made as T;
			if (node is null)
			{
				node = new T();
				Attach(node);
			}
			return node;
		}

		internal override string Value
		{
			get { return made is null ? null : made.Value; }
			set
			{
				if (made is JSONData)
					made.Value = value;
				else
					Attach(new JSONData(value));
			}
		}

		public override JSONNode this[string key]
		{
			get { return made is null ? new JSONLazyCreator(this, key) : made[key]; }
			set { Make<JSONClass>()[key] = value; }
		}

		public override JSONNode this[int index]
		{
			get { return made is null ? new JSONLazyCreator(null, null) : made[index]; }
			set { Make<JSONArray>()[index] = value; }
		}

		public override int Count
		{
			get { return made is null ? 0 : made.Count; }
		}

		public override void Add(JSONNode item)
		{
			Make<JSONArray>().Add(item);
		}

		public override void Add(string key, JSONNode item)
		{
			Make<JSONClass>().Add(key, item);
		}

		// Reading a missing array gives an empty one; reading does not create the key.
		public override JSONArray AsArray
		{
			get { return made is null ? new JSONArray() : made.AsArray; }
		}

		internal override void Write(StringBuilder sb, string indent, string current)
		{
			if (!(made is null))
				made.Write(sb, indent, current);
		}
	}
}
