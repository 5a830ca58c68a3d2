namespace HTTP.Zlib
{
	/// <summary>
	/// Indicates the flavor of zlib to use name internaly.
	/// </summary>
	internal enum ZlibStreamFlavor
	{
		/// <summary>
		/// The stream is in standard zlib format with a stream lead-in and
		/// 2-byte lead-out.
		/// </summary>
		ZLIB = 1950,

		/// <summary>
		/// The stream is standard deflate format with no lead-in or lead-out
		/// bytes.
		/// </summary>
		DEFLATE = 1951,
	
		/// <summary>
		/// The stream is in gzip format with complete headers and an 8-byte
		/// trailer.
		/// </summary>
		GZIP = 1952
	}
}
