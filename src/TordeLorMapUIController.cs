/*
 * Singleton that exposes a single popup reference for the map UI.
 */
using UnityEngine;

public class TordeLorMapUIController : MonoBehaviourSingleton<TordeLorMapUIController>
{
    public TordelorPopup popup;
}
