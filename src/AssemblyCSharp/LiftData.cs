/*
 * Bundles a lift's model line data with its lift content in one serializable record.
 */
namespace AssemblyCSharp
{
    [System.Serializable]
    public class LiftData
    {
        public ModelLineData ModelLineData;
        public LiftContent Content;
    }
}
