namespace HTTP.Zlib
{
	/// <summary>
	/// Describes whether to compress or decompress.
	/// </summary>
	public enum CompressionMode
	{
		/// <summary>
		/// Compress the data.
		/// </summary>
		Compress,
		/// <summary>
		/// Decompress the data.
		/// </summary>
		Decompress,
	}
}
