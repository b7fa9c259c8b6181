// Stand-in for UnityEngine.Application (Unity engine): levels by name (scenes are not written: loading drops the objects not kept and sends OnLevelWasLoaded).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, FlashPlayer = 15 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10, Russian = 30, Unknown = 42 }

	public static class Application
	{
		static readonly List<string> levels = new List<string>();
		public static string loadedLevelName { get; private set; } = "";
		public static int loadedLevel { get; private set; }
		public static bool isLoadingLevel { get; private set; }
		/// <summary>
		/// Always LinuxPlayer whatever the host, unlike Unity, which reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static string unityVersion { get { return "3.5.7f6"; } }
		/// <summary>
		/// Always English, unlike Unity, which reports the system's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		/// <summary>
		/// Always reachable by local network, unlike Unity, which reports the device's real
		/// connection.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string dataPath { get { return System.IO.Path.Combine(Resources.Root ?? Environment.CurrentDirectory, ".."); } }
		public static string persistentDataPath { get { return System.IO.Path.GetTempPath(); } }
		/// Set by Quit: the host ends its frame loop when it sees it.
		public static bool quitRequested { get; private set; }
		/// Every URL that OpenURL was asked to open (a browser is not started).
		public static readonly List<string> openedUrls = new List<string>();

		public static void Quit() { quitRequested = true; }
		public static void CancelQuit() { quitRequested = false; }
		public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>
		/// Does nothing, unlike Unity, where the web player passes the call to the page's
		/// JavaScript.
		/// </summary>
		public static void ExternalCall(string functionName, params object[] args) { }
		public static void ExternalEval(string script) { }

		public static void LoadLevel(string name) { LoadLevelAsync(name); }
		/// <summary>
		/// The index is a name's position in the order levels were first loaded here, not Unity's
		/// build-settings order, so an index not yet loaded throws.
		/// </summary>
		public static void LoadLevel(int index) { LoadLevel(levels[index]); }
		public static void LoadLevelAdditive(string name) { LoadLevelAdditiveAsync(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Load(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return Load(levels[index], false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Load(name, true); }

		/// Unity loads a level at the start of the next frame; so does the stand-in.
		static AsyncOperation Load(string name, bool additive)
		{
			var op = new AsyncOperation();
			isLoadingLevel = true;
			Engine.beforeFrame.Add(() =>
			{
				if (!levels.Contains(name)) levels.Add(name);
				if (!additive)
					foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) go.DestroyNow();
				loadedLevelName = name;
				loadedLevel = levels.IndexOf(name);
				Time.LevelLoaded();
				isLoadingLevel = false;
				op.Complete();
				foreach (GameObject go in GameObject.all.ToList())
					if (!go.destroyed && go.activeInHierarchy)
						foreach (Component c in go.components.ToArray())
							if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, "OnLevelWasLoaded", loadedLevel, true);
			});
			return op;
		}

		internal static void ResetState() { loadedLevelName = ""; loadedLevel = 0; isLoadingLevel = false; quitRequested = false; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// Only 0 or 1, unlike Unity, which also reports progress in between.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
		/// <summary>
		/// Load never reads this, so setting it false does not hold the level back as it does in
		/// Unity.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		internal void Complete() { isDone = true; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "Stand-in"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}

	public static class QualitySettings
	{
		public static int currentLevel { get; set; }
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return currentLevel; }
		public static void SetQualityLevel(int index) { currentLevel = index; }
		/// <summary>
		/// applyExpensiveChanges is ignored.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { currentLevel = index; }
	}

	public struct Resolution { public int width; public int height; public int refreshRate; }

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }
		public static float dpi { get { return 96f; } }
		public static int sleepTimeout { get; set; }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } }; } }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
	}

	[AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}
