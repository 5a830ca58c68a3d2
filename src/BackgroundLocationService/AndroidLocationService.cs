// Stand-in for the Android background location service (a device: the native GPS service is not here); it starts and stops, and has no locations to give.
using UnityEngine;

namespace BackgroundLocationService
{
	/// <summary>
	/// On a phone this would drive the native service that keeps logging fixes while the app is in
	/// the background. Here start and stop are only logged; the fixes of a run come through the
	/// engine's location service (Input.location) instead.
	/// </summary>
	public class AndroidLocationService : BgLocationService
	{
		public void start()
		{
			Debug.Log("AndroidLocationService: started (no native service here)");
		}

		public void stop()
		{
			Debug.Log("AndroidLocationService: stopped");
		}

		/// <summary>
		/// No background fixes were logged: always empty.
		/// </summary>
		public string getLocations()
		{
			return string.Empty;
		}

		public void deleteOld(long time)
		{
		}

		public void deleteAll()
		{
		}
	}
}
