using UnityEngine;

namespace BackgroundLocationService
{	
	public class LocationServiceFactory
	{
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
		/// Always returns an AndroidLocationService, whatever the platform.
		/// </summary>
		public static BgLocationService GetService()
		{
			BgLocationService service = null;
			service = new AndroidLocationService();
			return service;
		}
	}
}
