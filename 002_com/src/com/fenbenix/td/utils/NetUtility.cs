using System.IO;
using System.IO.Compression;

namespace com.fenbenix.td.utils
{
	/// <summary>
	/// Recognises the format of a server answer and packs or unpacks the bytes sent over HTTP.
	/// </summary>
	public static class NetUtility
	{
		public static bool IsJson(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}
			string s = str.Trim().TrimStart('\uFEFF');
			return s.StartsWith("{") || s.StartsWith("[");
		}

		public static bool IsXml(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}
			return str.Trim().TrimStart('\uFEFF').StartsWith("<");
		}

		/// <summary>
		/// GZip: packs the bytes with CompressionMode.Compress, unpacks them with Decompress.
		/// </summary>
		public static byte[] Zip(byte[] data, CompressionMode mode)
		{
			using (var output = new MemoryStream())
			{
				if (mode == CompressionMode.Compress)
				{
					using (var gzip = new GZipStream(output, CompressionMode.Compress))
					{
						gzip.Write(data, 0, data.Length);
					}
				}
				else
				{
					using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
					{
						gzip.CopyTo(output);
					}
				}
				return output.ToArray();
			}
		}
	}
}
