// Stand-in for the Unity engine: Light, RenderSettings and QualitySettings (settings kept, nothing lit).
namespace UnityEngine
{
	public enum LightType
	{
		Directional = 1,
		Point = 2
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
