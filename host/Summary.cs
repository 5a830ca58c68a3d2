// The run's summary: one log line per fact, read from the app's own objects (the host only reports).
using UnityEngine;

namespace Host
{
	public static class Summary
	{
		public static void Log(User user)
		{
			Scenes.Log("summary: scene loaded: " + Engine.LoadedSceneName);
			Scenes.Log("summary: pages shown: " + (user.PagesShown.Count > 0 ? string.Join(", ", user.PagesShown) : "none"));
			Scenes.LogShownPages();
		}
	}
}
