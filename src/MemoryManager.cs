using System.Text;
using UnityEngine;

/// <summary>
/// Names objects by their path in the scene hierarchy, for log messages and checks.
/// </summary>
public static class MemoryManager
{
	/// <summary>
	/// The path from the root, e.g. "Root/Panel/ScrollView".
	/// </summary>
	public static string GetGOPath(Transform transform)
	{
		if (transform == null)
		{
			return "<null>";
		}
		var sb = new StringBuilder(transform.name);
		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			sb.Insert(0, parent.name + "/");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Logs an error when the object does not sit at the expected path (the prefab's path without
	/// its folders, or the full path); returns whether it does.
	/// </summary>
	public static bool ValidaGOPath(string owner, GameObject gameObject, string expectedPath)
	{
		if (gameObject == null)
		{
			Debug.LogError(owner + ": no GameObject to check against " + expectedPath);
			return false;
		}
		string path = GetGOPath(gameObject.transform);
		string expectedName = expectedPath.Substring(expectedPath.LastIndexOf('/') + 1);
		if (path == expectedPath || path == expectedName || path.EndsWith("/" + expectedName) || gameObject.name.StartsWith(expectedName))
		{
			return true;
		}
		Debug.LogError(owner + ": GameObject at " + path + " expected at " + expectedPath);
		return false;
	}
}
