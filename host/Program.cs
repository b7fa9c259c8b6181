// The example that does Unity's part and no more: creates the start object, runs frames, and hands typed lines to the game's console.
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

		ConsoleManager console = CreateConsole();
		while (!Application.quitRequested)
		{
			Engine.Frame();
			if (!lines.TryTake(out string line, lines.Count > 0 ? 0 : 10))
			{
				if (lines.IsCompleted) break;
				continue;
			}
			if (line.Trim() == "quit") break;
			Type(console, line.Trim());
		}
		return 0;
	}

	/// <summary>
	/// The cheat console as the scene holds it: the object named "Console", its input, the popup of
	/// commands, the button that sends Enter, the close image.
	/// </summary>
	static ConsoleManager CreateConsole()
	{
		var go = new GameObject("Console");
		UnityEngine.Object.DontDestroyOnLoad(go);
		go.SetActive(false);
		ConsoleManager console = go.AddComponent<ConsoleManager>();
		Child(go, "Input").AddComponent<UIInput>();
		console.popupList = Child(go, "Cheats").AddComponent<UIPopupList>();
		console.doButton = Child(go, "DoButton").AddComponent<UIButtonMessage>();
		console.doButton.target = go;
		console.doButton.functionName = "Enter";
		console.closeImage = Child(go, "CloseImage").AddComponent<UISprite>();
		go.SetActive(true);
		Engine.Frame();
		return console;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// Opens the console if it is closed, types the line into its input and presses its button.
	/// </summary>
	static void Type(ConsoleManager console, string line)
	{
		if (!console.isActive) console.Show();
		console.GetComponentInChildren<UIInput>().text = line;
		UICamera.Click(console.doButton.gameObject);
		Debug.Log("> " + line);
	}
}
