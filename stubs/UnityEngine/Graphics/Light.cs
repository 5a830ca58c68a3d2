// Stand-in for the Unity engine: Light, RenderSettings and QualitySettings (settings kept, nothing lit).
using System;

namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public enum LightRenderMode
	{
		Auto = 0,
		ForcePixel = 1,
		ForceVertex = 2
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float bounceIntensity { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		public LightRenderMode renderMode { get; set; }
		public Texture cookie { get; set; }
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Material skybox { get; set; }
		public static Light sun { get; set; }
	}

	public static class QualitySettings
	{
		static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_level = 3;

		public static string[] names { get { return (string[])s_names.Clone(); } }
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static float shadowDistance { get; set; } = 40f;
		public static int pixelLightCount { get; set; } = 2;
		public static float lodBias { get; set; } = 1f;
		public static int maximumLODLevel { get; set; }
		public static int masterTextureLimit { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static bool softParticles { get; set; }

		public static int GetQualityLevel()
		{
			return s_level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_level = Math.Max(0, Math.Min(s_names.Length - 1, index));
		}

		public static void IncreaseLevel()
		{
			SetQualityLevel(s_level + 1);
		}

		public static void DecreaseLevel()
		{
			SetQualityLevel(s_level - 1);
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public enum ShadowQuality
	{
		Disable = 0,
		HardOnly = 1,
		All = 2
	}
}
