/*
 * Keeps the screen from sleeping while any caller holds a Handle from DisableSleep, and
 * ResumeSleep gives a handle back. Once no handles remain, Update counts kSleepTimeoutRestore
 * seconds down and then returns Screen.sleepTimeout to the system setting, unless a new handle
 * arrives first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SleepTimeoutController : MonoBehaviourSingleton<SleepTimeoutController>
{
	public class Handle {}

	private List<Handle> handles = new List<Handle>();
	private float sleepTimeoutReset = 0;
	private const float kSleepTimeoutRestore = 60;

	public Handle DisableSleep()
	{
		Handle handle = new Handle();
		handles.Add(handle);
		UpdateSleep();
		return handle;
	}

	public void DisableSleep(ref Handle handle)
	{
		if (handle != null)
			Debug.LogError("Previous handle should be null");
		handle = DisableSleep();
	}

	public void ResumeSleep(ref Handle handle)
	{
		if (handle == null)
			Debug.LogError("Handle is null, are you trying to call ResumeSleep twice on same handle?");
		if (!handles.Remove(handle))
			Debug.LogError("Failed to remove handle", this);
		handle = null;
		UpdateSleep();
	}

	private void UpdateSleep()
	{
		if (handles.Count > 0)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
		else
		{
			// The restore waits 60 seconds of frame time instead of happening at once, and Update
			// pauses the countdown while any handle exists.
			sleepTimeoutReset = kSleepTimeoutRestore;
		}
	}

	private void Update()
	{
		if (handles.Count > 0)
			return;

		if (sleepTimeoutReset > 0.0f)
		{
			sleepTimeoutReset -= Time.deltaTime;
			if (sleepTimeoutReset <= 0.0f)
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
}
