// Stand-in for the UniPasteBoard clipboard plugin (not on this machine): keeps the copied string.
public static class UniPasteBoard
{
	static string clipboard;

	public static void SetClipBoardString(string text)
	{
		clipboard = text;
	}

	// Not in the plugin's API as src uses it: lets a test read what was copied.
	public static string GetClipBoardString()
	{
		return clipboard;
	}
}
