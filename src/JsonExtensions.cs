/*
 * Turns an ArrayList into JSON text by recursion: JsonString sets up one StringBuilder, and Append
 * writes each value by its runtime type, calling itself for the entries of dictionaries and lists
 * and calling AppendString to quote and escape text.
 */
using System.Collections;
using System.Globalization;
using System.Text;

namespace SimpleJsonExtensions {

	/// <summary>
	/// Writes plain collections as JSON text, e.g. RemoteLogger's list of message Hashtables.
	/// </summary>
	public static class JsonExtensions {

		/// <summary>
		/// The list as a JSON array: dictionaries become objects, lists arrays, strings quoted
		/// strings and numbers plain numbers.
		/// </summary>
		public static string JsonString(this ArrayList list) {
			StringBuilder builder = new StringBuilder();
			Append(builder, list);
			return builder.ToString();
		}

		private static void Append(StringBuilder builder, object value) {
			if (value == null) {
				builder.Append("null");
			} else if (value is string) {
				AppendString(builder, (string)value);
			} else if (value is IDictionary) {
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value) {
					if (!first) { builder.Append(','); }
					first = false;
					// Keys are written through ToString, so a non-string key such as the int 3
					// becomes the string "3".
					AppendString(builder, entry.Key.ToString());
					builder.Append(':');
					Append(builder, entry.Value);
				}
				builder.Append('}');
			} else if (value is IList) {
				builder.Append('[');
				bool first = true;
				foreach (object item in (IList)value) {
					if (!first) { builder.Append(','); }
					first = false;
					Append(builder, item);
				}
				builder.Append(']');
			} else {
				// Numbers use the invariant culture, so 1.5 is written with a dot whatever the
				// device's locale.
				builder.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		private static void AppendString(StringBuilder builder, string text) {
			builder.Append('"');
			foreach (char c in text) {
				switch (c) {
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default:
					if (c < ' ') {
						builder.Append("\\u").Append(((int)c).ToString("x4"));
					} else {
						builder.Append(c);
					}
					break;
				}
			}
			builder.Append('"');
		}
	}
}
