// Stand-in for the Unity engine: Camera with real projection math (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0
	}

	/// <summary>A view of the scene, Unity's conventions: the camera looks down its local +Z, camera
	/// space is right-handed (looking down -Z), screen and viewport origins are bottom-left.</summary>
	public class Camera : Behaviour
	{
		float _aspect = -1f;
		Rect _rect = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		/// <summary>The shader SetReplacementShader named (kept, not used: nothing is drawn).</summary>
		public Shader replacementShader { get; private set; }
		public string replacementTag { get; private set; }

		/// <summary>Width over height of the view, unless set.</summary>
		public float aspect
		{
			get
			{
				if (_aspect > 0f)
					return _aspect;
				int h = pixelHeight;
				return h > 0 ? (float)pixelWidth / h : 1f;
			}
			set { _aspect = value; }
		}

		/// <summary>The normalised part of the target this camera draws into.</summary>
		public Rect rect
		{
			get { return _rect; }
			set { _rect = value; }
		}

		public Rect pixelRect
		{
			get
			{
				int tw, th;
				TargetSize(out tw, out th);
				float x0 = Clamp01(_rect.x), y0 = Clamp01(_rect.y);
				float x1 = Clamp01(_rect.x + _rect.width), y1 = Clamp01(_rect.y + _rect.height);
				return new Rect(x0 * tw, y0 * th, (x1 - x0) * tw, (y1 - y0) * th);
			}
			set
			{
				int tw, th;
				TargetSize(out tw, out th);
				_rect = new Rect(tw > 0 ? value.x / tw : 0f, th > 0 ? value.y / th : 0f, tw > 0 ? value.width / tw : 0f, th > 0 ? value.height / th : 0f);
			}
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		// ---- which cameras ----

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in Live())
				{
					if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		/// <summary>Unity sets this while a camera renders; here it is the main camera.</summary>
		public static Camera current
		{
			get { return main; }
		}

		/// <summary>Cameras of active objects in the scenes (not prefabs), lowest depth first.</summary>
		static List<Camera> Live()
		{
			// OrderBy keeps the scene order between cameras of the same depth.
			return FindObjectsOfType<Camera>().OrderBy(c => c.depth).ToList();
		}

		// ---- matrices ----

		/// <summary>OpenGL-style projection, as Unity reports it.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float n = nearClipPlane, f = farClipPlane;
				Matrix4x4 m = new Matrix4x4();
				if (orthographic)
				{
					float top = orthographicSize, right = orthographicSize * aspect;
					m.m00 = 1f / right;
					m.m11 = 1f / top;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float cot = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
					m.m00 = cot / aspect;
					m.m11 = cot;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
		}

		/// <summary>World to camera space: the camera's position and rotation (no scale), Z flipped.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Vector3 p, r, u, f;
				Frame(out p, out r, out u, out f);
				Matrix4x4 m = new Matrix4x4();
				m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
				m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
				m.m20 = -f.x; m.m21 = -f.y; m.m22 = -f.z; m.m23 = Vector3.Dot(f, p);
				m.m33 = 1f;
				return m;
			}
		}

		void Frame(out Vector3 position, out Vector3 right, out Vector3 up, out Vector3 forward)
		{
			Transform t = transform;
			Quaternion q = t != null ? t.rotation : Quaternion.identity;
			position = t != null ? t.position : Vector3.zero;
			right = q * new Vector3(1f, 0f, 0f);
			up = q * new Vector3(0f, 1f, 0f);
			forward = q * new Vector3(0f, 0f, 1f);
		}

		// ---- points ----

		/// <summary>x, y in 0..1 across the view; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p, r, u, f;
			Frame(out p, out r, out u, out f);
			Vector3 d = position - p;
			float x = Vector3.Dot(d, r), y = Vector3.Dot(d, u), z = Vector3.Dot(d, f);
			float vx, vy;
			if (orthographic)
			{
				vx = x / (orthographicSize * aspect);
				vy = y / orthographicSize;
			}
			else
			{
				float t = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
				// A point at the camera's own depth has no projection; Unity gives infinities too.
				vx = x / (z * t * aspect);
				vy = y / (z * t);
			}
			return new Vector3((vx + 1f) * 0.5f, (vy + 1f) * 0.5f, z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 p, r, u, f;
			Frame(out p, out r, out u, out f);
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
			float x, y;
			if (orthographic)
			{
				x = nx * orthographicSize * aspect;
				y = ny * orthographicSize;
			}
			else
			{
				float t = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
				x = nx * z * t * aspect;
				y = ny * z * t;
			}
			return p + r * x + u * y + f * z;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f, pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
		}

		/// <summary>From the near plane through the point (a perspective camera's rays start at its centre's
		/// direction; an orthographic camera's all point forward).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 p, r, u, f;
			Frame(out p, out r, out u, out f);
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? f : origin - p;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		// ---- drawing (none) ----

		/// <summary>Nothing is drawn: a target texture is only cleared to the background colour.</summary>
		public void Render()
		{
			RenderTexture rt = targetTexture;
			if (rt != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
				rt.Clear(backgroundColor);
		}

		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			replacementShader = shader;
			this.replacementTag = replacementTag;
		}

		void TargetSize(out int w, out int h)
		{
			RenderTexture rt = targetTexture;
			if (rt != null)
			{
				w = rt.width;
				h = rt.height;
			}
			else
			{
				w = Screen.width;
				h = Screen.height;
			}
		}

		static float Clamp01(float v)
		{
			return v < 0f ? 0f : (v > 1f ? 1f : v);
		}
	}
}
