// Engine stand-in for UnityEngine.Time: the host's frame clock, timeScale honoured.
namespace UnityEngine
{
	public static class Time
	{
		static float s_timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// In this stub this advances only once per frame, unlike Unity, where it reads the real
		/// clock on each call.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * s_timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
			frameCount = 0;
			s_timeScale = 1f;
		}
	}
}
