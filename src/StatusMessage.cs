using UnityEngine;

/// <summary>
/// The status tray's message log: each status text is added as a new line at the bottom, and the
/// whole log can be copied to the clipboard.
/// </summary>
public class StatusMessage : MonoBehaviour
{
	public tk2dTextMesh messagesText;
	public tk2dUIScrollableArea scrollArea;

	private string _log = string.Empty;

	public void AddStatusText(string text)
	{
		if (_log.Length > 0)
		{
			_log += "\n";
		}
		_log += text;

		messagesText.text = _log;
		messagesText.Commit();

		// The scroll content is as long as the text is tall.
		scrollArea.ContentLength = messagesText.GetEstimatedMeshBoundsForString(_log).size.y;
	}

	public void CopyToClipboard()
	{
		UniPasteBoard.SetClipBoardString(_log);
	}
}
