// The tests' frame loop and the data folder they start the host over.
using System;
using UnityEngine;

/// <summary>The repository's data/ folder, and frames run until a condition holds.</summary>
public static class MapScene
{
	/// <summary>The repository's data/ folder, as the host finds it.</summary>
	public static string DataFolder
	{
		get { return new Host.Options().DataFolder; }
	}

	/// <summary>
	/// Runs frames of dt until cond holds, letting real time pass for the local servers and the reading threads: at most
	/// maxFrames frames if given (a bound in game time), else at most a minute of real time.
	/// </summary>
	public static bool RunUntil(Func<bool> cond, float dt = 1f / 30f, int maxFrames = 0)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; maxFrames > 0 ? i < maxFrames : watch.Elapsed.TotalSeconds < 60; i++)
		{
			if (cond()) return true;
			Engine.Tick(dt);
			System.Threading.Thread.Sleep(2);
		}
		return cond();
	}
}
