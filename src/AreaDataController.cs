/*
 * Abstract singleton base whose subclasses start the area data scene from two given pages. It also
 * offers helpers to open an area's map and to fetch the shared instance as a subclass type.
 */
using AssemblyCSharp;
using UnityEngine;

public abstract class AreaDataController : MonoBehaviourSingleton<AreaDataController> {
        
    // Interface

    // Specializations should implement these methods
    public abstract void BeginDataScene(MenuControllerBase defaultPage, MenuControllerBase areaDownloadPage);

    // Utility
    protected static void OpenMap(FPArea area) {
        MenuControllerStartupResortSelection.OpenMap(area);
    }

    public static T GetInstance<T>() where T : AreaDataController {
        // The shared instance is cast to T, so the cast fails if the registered controller is
        // another subclass.
        return (T)MonoBehaviourSingleton<AreaDataController>.Instance;
    }
}
