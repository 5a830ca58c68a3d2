using UnityEngine;

/// <summary>
/// Data download logic for running animated background behind loading
/// Gets called after Scene Selection menu, logic should be shared with LogingIn menu
/// </summary>
public abstract class DownloadDataUIController : MonoBehaviourSingleton<DownloadDataUIController>
{
    /// <summary>
    /// Called once the login step is done, to start the data scene.
    /// </summary>
    public abstract void OnLoginSuccess();
}
