namespace AssemblyCSharp
{
	/// <summary>
	/// Build-wide constants of the core assembly.
	/// </summary>
	public static class CoreAssembly
	{
		/// <summary>
		/// Data version as "major.minor"; downloads and caches of another version are refreshed.
		/// </summary>
		public const string DataVersion2Part = "1.2";
	}
}
