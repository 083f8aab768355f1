// UniPasteBoard stand-in: keeps and prints the text copied to the clipboard.
using UnityEngine;

public static class UniPasteBoard
{
	public static string Clipboard { get; private set; }

	public static void SetClipBoardString(string text)
	{
		Clipboard = text;
		Debug.Log("Clipboard: " + text);
	}
}
