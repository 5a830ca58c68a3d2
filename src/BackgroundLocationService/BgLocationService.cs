/*
 * Starts and stops a location service, returns locations as a string, and deletes stored ones.
 */
using UnityEngine;

namespace BackgroundLocationService
{
    public interface BgLocationService
    {
        void start();
        void stop();
        string getLocations();
        void deleteOld(long time);
        void deleteAll();
    }
}
