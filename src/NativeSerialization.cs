/// <summary>
/// Same object-graph format as BinarySerialization, under its own file header.
/// </summary>
public static class NativeSerialization
{
	internal const string kMagic = "FMNS";

	/// <summary>
	/// Writes the item to the path (its folder must exist; AssetManager makes it).
	/// </summary>
	public static void SerializeToFile(object item, string path)
	{
		BinarySerialization.WriteFile(item, path, false, kMagic);
	}

	/// <summary>
	/// The object held in the bytes, or null (logged) when they hold no T.
	/// </summary>
	public static T Deserialize<T>(byte[] data)
	{
		return BinarySerialization.Read<T>(data, "NativeSerialization");
	}
}
