// Stand-in for the Unity engine: Font (a named font asset; no glyphs).
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}

		public Material material { get; set; }
		public string[] fontNames { get; set; } = new string[0];
		public bool dynamic { get { return true; } }
		public int fontSize { get; set; } = 16;
		public int lineHeight { get { return fontSize + fontSize / 4; } }
	}
}
