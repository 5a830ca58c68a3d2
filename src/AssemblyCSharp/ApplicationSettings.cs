namespace AssemblyCSharp
{
	public static class ApplicationSettings
	{
		//WE HAVE DIFFERENT CULL MASTERS FOR DIFFERENT SKUs
		public static int Camera3DDefaultCullingMask; // NOTE: set in FPPLatformsConfig() with known_cullLayers layermask.
		
		//CAN BE USED TO ALLOW DEVELOPERS TO RELEASE A VERSION WITHOUT HAVING TO WAIT FOR THE LSP BETA TO END.
		public static bool IsLocationSharingInBeta()
		{
			// Always true, so location sharing is always treated as in beta.
			return true;
		}
	}
}
