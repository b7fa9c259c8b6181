// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): real HTTP through HttpClient; file:// addresses read the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? ""))); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }
		/// <summary>
		/// fileName and mimeType are ignored, and the bytes are joined to the urlencoded fields;
		/// Unity's WWWForm sends binary data as multipart/form-data.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { AddBinaryData(fieldName, contents); }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
		public byte[] data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var f in fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<byte[]> request;
		string failure;

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		/// <summary>
		/// The headers argument is ignored in this stub, unlike Unity, which sends these headers
		/// with the request.
		/// </summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			request = Fetch(url, postData);
		}

		async Task<byte[]> Fetch(string address, byte[] postData)
		{
			try
			{
				if (address.StartsWith("file://")) return File.ReadAllBytes(new Uri(address).LocalPath);
				HttpResponseMessage response = postData == null
					? await client.GetAsync(address).ConfigureAwait(false)
					: await client.PostAsync(address, new ByteArrayContent(postData) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } }).ConfigureAwait(false);
				byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				return body;
			}
			catch (Exception e) { failure = e.Message; return new byte[0]; }
		}

		public string url { get; private set; }
		// A pending request lets up to a frame's worth of real time pass, so the simulated clock that
		// times requests out keeps pace with the network.
		public bool isDone { get { return request.IsCompleted || request.Wait(TimeSpan.FromSeconds(Engine.FrameStep)); } }
		public float progress { get { return request.IsCompleted ? 1f : 0f; } }
		public float uploadProgress { get { return request.IsCompleted ? 1f : 0f; } }
		public string error { get { return request.IsCompleted ? failure : null; } }
		public byte[] bytes { get { return request.IsCompleted ? request.Result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		/// <summary>
		/// In this stub this is always a blank 2x2 texture, while Unity decodes the downloaded
		/// image.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		/// <summary>
		/// This always stays empty in this stub, while Unity fills it from the response.
		/// </summary>
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public void LoadImageIntoTexture(Texture2D tex) { if (tex != null) tex.LoadImage(bytes); }
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
	}
}
