/// <summary>
/// Text helpers for tk2d text meshes.
/// </summary>
public class TextUtils {

	/// <summary>
	/// Returns text unchanged if it fits in maxWidth (the text mesh's local units); otherwise drops
	/// characters from the end until the rest plus suffix fits, e.g. "Forwards" to "Forw...".
	/// </summary>
	public static string TruncateStringToFitWidth(tk2dTextMesh textMesh, string text, int maxWidth, string suffix) {
		if (string.IsNullOrEmpty(text) || textMesh.GetEstimatedMeshBoundsForString(text).size.x <= maxWidth) {
			return text;
		}

		string truncated = text;
		while (truncated.Length > 0) {
			truncated = truncated.Substring(0, truncated.Length - 1);
			if (textMesh.GetEstimatedMeshBoundsForString(truncated + suffix).size.x <= maxWidth) {
				break;
			}
		}
		return truncated + suffix;
	}
}
