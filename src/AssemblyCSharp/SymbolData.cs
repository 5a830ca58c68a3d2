namespace AssemblyCSharp
{
	[System.Serializable]
    public class SymbolData
    {
		//Data used throughout the application
		public ModelPointData ModelPointData;

		//Data taken from CMS
		public SymbolContent Content;		
	}
}
