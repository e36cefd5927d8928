// Stand-in for the device clipboard plug-in: keeps the text last copied.
public static class ClipboardPlugin
{
	public static string Text { get; private set; }

	public static void Copy(string text)
	{
		Text = text;
	}
}
