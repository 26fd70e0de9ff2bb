// Stand-in for SimpleJSON's JSON.Parse. Every scalar, quoted or not (numbers, true, null...),
// becomes a string node; malformed text throws FormatException.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			int pos = 0;
			JSONNode node = ParseValue(text, ref pos);
			SkipSpace(text, ref pos);
			if (pos < text.Length)
				throw Error(text, pos);
			return node;
		}

		static JSONNode ParseValue(string text, ref int pos)
		{
			SkipSpace(text, ref pos);
			// Empty or blank text throws here; SimpleJSON's parser returns null for it.
			if (pos >= text.Length)
				throw Error(text, pos);

			char c = text[pos];
			if (c == '{')
			{
				JSONClass obj = new JSONClass();
				pos++;
				SkipSpace(text, ref pos);
				if (Peek(text, pos) == '}')
				{
					pos++;
					return obj;
				}
				while (true)
				{
					SkipSpace(text, ref pos);
					string key = ParseString(text, ref pos);
					SkipSpace(text, ref pos);
					Expect(text, ref pos, ':');
					obj[key] = ParseValue(text, ref pos);
					SkipSpace(text, ref pos);
					if (Peek(text, pos) == ',')
					{
						pos++;
						continue;
					}
					Expect(text, ref pos, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				JSONArray array = new JSONArray();
				pos++;
				SkipSpace(text, ref pos);
				if (Peek(text, pos) == ']')
				{
					pos++;
					return array;
				}
				while (true)
				{
					array.Add(ParseValue(text, ref pos));
					SkipSpace(text, ref pos);
					if (Peek(text, pos) == ',')
					{
						pos++;
						continue;
					}
					Expect(text, ref pos, ']');
					return array;
				}
			}
			if (c == '"')
				return new JSONData(ParseString(text, ref pos));

			// A bare token: kept as its text.
			int start = pos;
			while (pos < text.Length && ",:]}[{\"".IndexOf(text[pos]) < 0 && !char.IsWhiteSpace(text[pos]))
				pos++;
			if (pos == start)
				throw Error(text, pos);
			return new JSONData(text.Substring(start, pos - start));
		}

		static string ParseString(string text, ref int pos)
		{
			Expect(text, ref pos, '"');
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= text.Length)
					throw Error(text, pos);
				char c = text[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= text.Length)
					throw Error(text, pos);
				char e = text[pos++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (pos + 4 > text.Length)
							throw Error(text, pos);
						sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						pos += 4;
						break;
					default: sb.Append(e); break; // \" \\ \/
				}
			}
		}

		static void SkipSpace(string text, ref int pos)
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		static char Peek(string text, int pos)
		{
			return pos < text.Length ? text[pos] : '\0';
		}

		static void Expect(string text, ref int pos, char c)
		{
			if (Peek(text, pos) != c)
				throw Error(text, pos);
			pos++;
		}

		static Exception Error(string text, int pos)
		{
			return new FormatException("JSON parse error at " + pos + " of " + text.Length);
		}
	}
}
