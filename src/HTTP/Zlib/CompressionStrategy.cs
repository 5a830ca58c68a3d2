namespace HTTP.Zlib
{
	/// <summary>
	/// Compression strategy flags for deflate stream compressors. Matches up with ZLIB's Z_* CompressionStrategy constants.
	/// </summary>
	public enum CompressionStrategy
	{
		/// <summary>
		/// The default strategy.
		/// </summary>
		DEFAULT = 0,

		/// <summary>
		/// This strategy is only effective for DeflateStream.  It 
		/// is intended to filter the output data, and results in 
		/// encodings where the literals have a Gaussian distribution 
		/// rather than a uniform distribution. This strategy causes 
		/// the compressor to spend more time on the pattern matching 
		/// operation.
		/// 
		/// Using this strategy may or may not result in better compression, 
		/// depending on the data.
		/// 
		/// Z_FILTERED
		/// </summary>
		FILTERED,

		/// <summary>
		/// Using this strategy, the compressor does not look for 
		/// pattern matches in the sliding window.  It does Huffman encoding only.
		/// 
		/// Z_HUFFMAN_ONLY
		/// </summary>
		HUFFMAN_ONLY,
	}
}
