// Stand-in for the Unity engine: LayerMask and the layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		/// <summary>The layer names, index = layer; the host or a test may set more.</summary>
		public static readonly string[] LayerNames = new string[32] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? LayerNames[layer] : ""; }

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
				if (LayerNames[i] == layerName) return i;
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l != -1) mask |= 1 << l;
			}
			return mask;
		}
	}
}
