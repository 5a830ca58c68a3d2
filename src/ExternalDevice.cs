/*
 * A location provider whose Location is assigned from outside. Each frame, once the terrain
 * heightmap is ready, it pushes any set location to the object registered through
 * SetLocationObject.
 */
using UnityEngine;
using AssemblyCSharp;

public class ExternalDevice : MonoBehaviour, ILocationProvider 
{
    public WorldLocation Location { get; set; }

    private IUpdateableLocation locatedObject;
    public IUpdateableLocation LocatedObject
    {
        get
        {
            return this.locatedObject;
        }
    }
    
    void Start ()
    {
    }

    /// <summary>
    /// Nothing is pushed while Location or the registered object is null, so either can be set in
    /// any order.
    /// </summary>
    void Update ()
    {
        if (TerrainFacade.Instance == null)
        {
            return;
        }
        
        if (!TerrainFacade.Instance.IsHeightmapReady())
        {
            return;
        }
        
        if (Location != null)
        {
            if (LocatedObject != null)
            {
                LocatedObject.UpdateLocation (Location);
            }
        }
    }
    
    /* Called to set the object that will be updated with the x device location */
    public void SetLocationObject (IUpdateableLocation obj)
    {
        this.locatedObject = obj;
    }

    bool showIt=false;

}
