using UnityEngine;

public partial class TerrainFacade : MonoBehaviour {
    /// <summary>
    /// One loading request shown by the listener's loading screen; the terrain holds it while it
    /// loads and gives it back through HideLoadingScreen. The listener decides what it holds (the
    /// app's LoadingScreen.Instance derives from it), and a listener without a screen gives null.
    /// </summary>
    public abstract class LoadingScreenHandle {
    }
}
