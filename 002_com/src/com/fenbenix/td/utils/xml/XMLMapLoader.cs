namespace com.fenbenix.td.utils.xml
{
	/// <summary>
	/// Reads the game's XML text files.
	/// </summary>
	public static class XMLMapLoader
	{
		/// <summary>
		/// The text without the byte order mark that some editors put before the XML declaration.
		/// </summary>
		public static string GetTextWithoutBOM(string text)
		{
			return string.IsNullOrEmpty(text) ? text : text.TrimStart('\uFEFF', '\u200B');
		}
	}
}
