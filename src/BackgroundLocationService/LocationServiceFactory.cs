/*
 * Chooses the background location service implementation for the current platform.
 */
using UnityEngine;

namespace BackgroundLocationService
{	
	public class LocationServiceFactory
	{
		/// <summary>
		/// Placeholder used on platforms other than Android: each call only logs a message, except
		/// deleteAll, which does nothing. getLocations returns an empty string, so callers see no
		/// stored locations.
		/// </summary>
		class Stub : BgLocationService
		{
	        public void start()
            {
                Debug.Log("Stub: Service started");
            }

	        public void stop()
            {
                Debug.Log("Stub: Service stop");
            }

	        public string getLocations()
            {
                Debug.Log("Stub: Service getLocations");
                return string.Empty;
            }

	        public void deleteOld(long time)
            {
                Debug.Log("Stub: Service deleteOld");
            }

	        public void deleteAll()
            {

            }
		}

		/// <summary>
		/// Returns an AndroidLocationService on Android, and a stub on other platforms.
		/// </summary>
		public static BgLocationService GetService()
		{
			BgLocationService service = null;
			if (Application.platform == RuntimePlatform.Android)
				service = new AndroidLocationService();
			else
				service = new Stub();
			return service;
		}
	}
}
