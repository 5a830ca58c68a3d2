// Stand-in for UnitySerializer: Radical's scene helpers and the DoNotSerialize attribute.
using System;
using UnityEngine;

/// <summary>Marks a member that the serializer leaves out.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DoNotSerializeAttribute : Attribute
{
}

public static class Radical
{
	/// <summary>Puts child under parent (under the root when parent is null), keeping its place in the world.</summary>
	public static void SetParent(GameObject child, GameObject parent)
	{
		child.transform.parent = parent == null ? null : parent.transform;
	}

	/// <summary>The first transform named name below root (root included), active or not.</summary>
	public static Transform FindChildIncludingDeactivated(Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindChildIncludingDeactivated(root.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
