using System.IO;
using System.Text;

namespace com.fenbenix.utils
{
	/// <summary>
	/// File helpers for developer tools.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// Writes the text to the file as UTF-8, replacing it if it exists and creating its folder if
		/// needed. A relative path is taken from the working folder.
		/// </summary>
		public static void WriteStringToFile(string text, string path)
		{
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(path, text, new UTF8Encoding(false));
		}
	}
}
