// Stand-in for UnityEngine.Time (Unity engine): simulated clock, advanced by Engine.Frame() by a fixed step times timeScale.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Returns deltaTime unsmoothed, unlike Unity, which averages recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float maximumDeltaTime { get; set; } = 0.3333f;
		static float levelLoadTime;

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			realtimeSinceStartup += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded() { levelLoadTime = time; }

		internal static void ResetClock()
		{
			time = 0f; deltaTime = 0f; unscaledDeltaTime = 0f; realtimeSinceStartup = 0f; frameCount = 0; timeScale = 1f; levelLoadTime = 0f;
		}
	}
}
