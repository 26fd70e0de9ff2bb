// Stand-in for SimpleJSON's JSONNode (the old SimpleJSON API with JSONClass); the library is not on this machine.
// Scalars are kept as strings. Reading a missing key gives a node that equals null and that,
// when assigned to, creates the key in its parent.
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public abstract class JSONNode
	{
		// The text of a scalar; containers have none.
		internal virtual string Value
		{
			get { return null; }
			set { }
		}

		public virtual JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set { }
		}

		public virtual JSONNode this[int index]
		{
			get { return new JSONLazyCreator(null, null); }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual void Add(JSONNode item)
		{
		}

		public virtual void Add(string key, JSONNode item)
		{
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public int AsInt
		{
			get
			{
				int result;
				int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
				return result;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		public float AsFloat
		{
			get
			{
				float result;
				float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
				return result;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		public static JSONNode Parse(string text)
		{
			return JSON.Parse(text);
		}

		// Compact JSON.
		public override string ToString()
		{
			return ToString(string.Empty);
		}

		// Indented JSON, one level per `indent`; an empty indent gives compact JSON.
		public string ToString(string indent)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, indent, string.Empty);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb, string indent, string current);

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s ?? string.Empty)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		static bool IsNull(object o)
		{
			JSONLazyCreator lazy = o as JSONLazyCreator;
			return o is null || (!(lazy is null) && lazy.IsEmpty);
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (IsNull(a) && IsNull(b))
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode node)
		{
			return node is null ? null : node.Value;
		}
	}
}
