// The host's side of the player: the cheat console object as the scene holds it, typing a line into it, and the mouse's click on an object.
using System.Linq;
using UnityEngine;

public static class HostConsole
{
	/// <summary>
	/// The cheat console as the scene holds it: the object named "Console", its input, the popup of
	/// commands, the button that sends Enter, the close image.
	/// </summary>
	public static ConsoleManager Create()
	{
		var go = new GameObject("Console");
		Object.DontDestroyOnLoad(go);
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

	/// <summary>
	/// The mouse's click, as NGUI delivers it, on the first active object whose path in the scene
	/// ends with the given one ("PlayMenuPanel/PlayButton"), or on the n-th of them in the scene's
	/// order where a number follows ("TowerDeck/Cards/DeckCard(Clone) 2"), once no menu is switching
	/// its panels: a click typed ahead waits for it, up to 20 simulated seconds; false if it never comes,
	/// or at once if the object's collider is off (NGUI's ray passes it by).
	/// </summary>
	public static bool Click(string path)
	{
		GameObject go = WaitFor(path);
		if (go == null || !UICamera.Reaches(go)) return false;
		// Pressed in one frame and let go in the next, as a hand clicks: the mouse button is
		// down for the frame before the click reaches the object.
		UICamera.Press(go, true);
		Engine.Frame();
		UICamera.Press(go, false);
		return true;
	}

	/// <summary>
	/// The mouse pressed on the object (found as Click finds it), moved by the given screen pixels
	/// and let go, as NGUI delivers a drag (a slider's thumb along the slider).
	/// </summary>
	public static bool Drag(string path, Vector2 delta)
	{
		GameObject go = WaitFor(path);
		if (go == null || !UICamera.Reaches(go)) return false;
		UICamera.Drag(go, delta, null);
		return true;
	}

	static GameObject WaitFor(string path)
	{
		int space = path.LastIndexOf(' '), n;
		if (space < 0 || !int.TryParse(path.Substring(space + 1), out n)) n = 1;
		else path = path.Substring(0, space);
		for (int frame = 0; frame < 400; frame++, Engine.Frame())
		{
			GameObject go = Find(path).Skip(n - 1).FirstOrDefault();
			if (go != null && !Object.FindObjectsOfType<UIPanelManager>().Any(m => m.Changing)) return go;
		}
		return null;
	}

	/// <summary>
	/// The active objects whose path ends with the given one, in the scene's order (each root's
	/// objects depth first, children in their order).
	/// </summary>
	static System.Collections.Generic.IEnumerable<GameObject> Find(string path)
	{
		var order = new System.Collections.Generic.List<Transform>();
		System.Action<Transform> walk = null;
		walk = t => { order.Add(t); foreach (Transform c in t) walk(c); };
		foreach (Transform root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) walk(root);
		foreach (Transform t in order)
		{
			string full = t.name;
			for (Transform p = t.parent; p != null; p = p.parent) full = p.name + "/" + full;
			if (t.gameObject.activeInHierarchy && (full == path || full.EndsWith("/" + path))) yield return t.gameObject;
		}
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
	public static void Type(ConsoleManager console, string line)
	{
		if (!console.isActive) console.Show();
		console.GetComponentInChildren<UIInput>().text = line;
		UICamera.Click(console.doButton.gameObject);
	}
}
