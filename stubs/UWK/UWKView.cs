// Stand-in for uWebKit (the UWK web-view plug-in): a view that keeps its URL and state and renders nothing; the plug-in's own data types.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A web page view. There is no browser: loading a URL just records it (and its history), so the
/// page never finishes loading and no script runs.
/// </summary>
public class UWKView : MonoBehaviour
{
	public string URL = "";
	public int MaxWidth = 1024;
	public int MaxHeight = 1024;
	public bool Visible = true;

	readonly List<string> history = new List<string>();
	int historyIndex = -1;

	public string Title { get; private set; } = "";
	public bool Loaded { get { return false; } }
	public int Width { get { return MaxWidth; } }
	public int Height { get { return MaxHeight; } }

	public void LoadURL(string url)
	{
		if (historyIndex < history.Count - 1) history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
		history.Add(url);
		historyIndex = history.Count - 1;
		URL = url;
	}

	public void Back() { if (historyIndex > 0) URL = history[--historyIndex]; }
	public void Forward() { if (historyIndex < history.Count - 1) URL = history[++historyIndex]; }
	public void Reload() { }
	public void Show() { Visible = true; }
	public void Hide() { Visible = false; }
	public void SetSize(int width, int height) { MaxWidth = width; MaxHeight = height; }
}

namespace UWK
{
	/// A command passed between the plug-in and its web process.
	public struct Command
	{
		public int Type;
		public int Source;
		public int ID;
		public int NumArgs;
		public IntPtr Args;
	}

	/// A message from a page's script bridge.
	public class BridgeEventArgs : EventArgs
	{
		public UWKView View;
		public string Name;
		public string Value;
	}

	/// A command the web process has handled.
	public class CommandProcessEventArgs : EventArgs
	{
		public Command Command;
	}
}
