// The example that does Unity's part and no more: creates the start object, runs frames, and hands typed lines to the game's console ("click <object>" and "drag <object> <dx> <dy>" to the mouse, "wait <seconds>" lets game time pass).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		var lines = new BlockingCollection<string>();
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();

		ConnectionController start = new GameObject("ConnectionController").AddComponent<ConnectionController>();
		while (!start.IsBooted && start.BootError == null) Engine.Frame();
		if (start.BootError != null) return 1;
		Debug.Log("Booted: level \"" + Application.loadedLevelName + "\", player " + ProfileManager.Instance.Profile.Name + ", level " + ProfileManager.Instance.Profile.Level + ", silver " + ProfileManager.Instance.Profile.Silver);

		ConsoleManager console = HostConsole.Create();
		while (!Application.quitRequested)
		{
			Engine.Frame();
			if (!lines.TryTake(out string line, lines.Count > 0 ? 0 : 10))
			{
				if (lines.IsCompleted) break;
				continue;
			}
			if (line.Trim() == "quit") break;
			if (line.StartsWith("wait ") && float.TryParse(line.Substring(5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
			{
				// Lets the game's time pass, as a player waits before the next click.
				for (float end = Time.time + seconds; Time.time < end; ) Engine.Frame();
				continue;
			}
			if (line.StartsWith("click "))
			{
				string path = line.Substring(6).Trim();
				Debug.Log(HostConsole.Click(path) ? "clicked " + path : "nothing to click at " + path);
				continue;
			}
			string[] words = line.Trim().Split(' ');
			if (words[0] == "drag" && words.Length > 3 && float.TryParse(words[words.Length - 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float dx) && float.TryParse(words[words.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float dy))
			{
				string path = string.Join(" ", words, 1, words.Length - 3);
				Debug.Log(HostConsole.Drag(path, new Vector2(dx, dy)) ? "dragged " + path : "nothing to drag at " + path);
				continue;
			}
			HostConsole.Type(console, line.Trim());
			Debug.Log("> " + line.Trim());
		}
		return 0;
	}
}
