/*
 * Wraps house content in the multi-polygon managed object, passing the line renderer through to
 * the base, and always reports itself as a polygon.
 */
namespace AssemblyCSharp
{
    public class HouseManagedObject : MultiPolygonManagedObject<HouseContent>
    {
        public HouseManagedObject(GenericLineRenderer lineRenderer, HouseContent house) : base(lineRenderer, house)
        {

        }

        public override bool IsPolygon
        {
            get
            {
                return true;
            }
        }
    }
}
