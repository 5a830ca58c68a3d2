// Stand-in for the Unity engine: LayerMask and the layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		/// <summary>The layer names, index = layer; the host or a test may set more.</summary>
		public static readonly string[] LayerNames = new string[32] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
				if (LayerNames[i] == layerName) return i;
			return -1;
		}
	}
}
