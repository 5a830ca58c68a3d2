/*
 * Bundles a piste's model line data with its piste content in one serializable record.
 */
namespace AssemblyCSharp
{
	[System.Serializable]
    public class PisteData
    {
		public ModelLineData ModelLineData;
		public PisteContent Content;
    }
}
