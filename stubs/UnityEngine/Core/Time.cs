// Stand-in for the Unity engine: Time, advanced by Engine.Tick.
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		/// <summary>Game time of this frame (scaled).</summary>
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float smoothDeltaTime { get; private set; }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float dt)
		{
			if (dt < 0f) dt = 0f;
			frameCount++;
			// realtimeSinceStartup grows only by the ticked seconds in this stub, unlike Unity,
			// where it follows the real clock.
			realtimeSinceStartup += dt;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			float scaled = Mathf.Min(dt, maximumDeltaTime) * s_TimeScale;
			deltaTime = scaled;
			time += scaled;
			smoothDeltaTime = smoothDeltaTime == 0f ? scaled : smoothDeltaTime * 0.8f + scaled * 0.2f;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			realtimeSinceStartup = 0f;
			smoothDeltaTime = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
