namespace AssemblyCSharp
{
    public interface ILocationProvider
    {
        /// <summary>
        /// This are the coordinates of the object in geographical space.
        /// Let's not call it LatitudeLongitude to keep the separation.
        /// </summary>
        WorldLocation Location { get; set; }
        /// <summary>
        /// Read-only here; change it only through SetLocationObject.
        /// </summary>
        IUpdateableLocation LocatedObject { get; }
        void SetLocationObject(IUpdateableLocation locationObject);
    }
}
