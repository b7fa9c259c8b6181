using UnityEngine;

namespace com.fenbenix.td.utils.xml
{
	/// <summary>
	/// Reads the game's XML text files.
	/// </summary>
	public static class XMLMapLoader
	{
		/// <summary>
		/// The asset's text without the byte order mark that some editors put before the XML declaration.
		/// </summary>
		public static string GetTextWithoutBOM(TextAsset asset)
		{
			return asset.text.TrimStart('\uFEFF');
		}
	}
}
