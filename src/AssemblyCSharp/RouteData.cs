/*
 * Bundles a route's model line data with its route content in one serializable record.
 */
namespace AssemblyCSharp
{
	[System.Serializable]
	public class RouteData
	{
		public ModelLineData ModelLineData;
		public RouteContent Content;
	}
}
