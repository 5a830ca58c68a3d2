// Stand-in for the Unity engine: GeometryUtility, frustum planes and box tests.
using System;
using System.Reflection;

namespace UnityEngine
{
	public static partial class GeometryUtility
	{
		/// <summary>The six planes (left, right, bottom, top, near, far) of a world-to-clip matrix, normals inwards.</summary>
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Plane[] planes = new Plane[6];
			CalculateFrustumPlanes(worldToProjectionMatrix, planes);
			return planes;
		}

		public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
		{
			Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
			planes[0] = MakePlane(r3 + r0);
			planes[1] = MakePlane(r3 - r0);
			planes[2] = MakePlane(r3 + r1);
			planes[3] = MakePlane(r3 - r1);
			planes[4] = MakePlane(r3 + r2);
			planes[5] = MakePlane(r3 - r2);
		}

		/// <summary>Planes of a camera: projectionMatrix * worldToCameraMatrix, read from the camera component.</summary>
		public static Plane[] CalculateFrustumPlanes(Component camera)
		{
			Type t = camera.GetType();
			PropertyInfo proj = t.GetProperty("projectionMatrix");
			PropertyInfo view = t.GetProperty("worldToCameraMatrix");
			if (proj == null || view == null)
				throw new ArgumentException("CalculateFrustumPlanes needs a camera");
			Matrix4x4 m = (Matrix4x4)proj.GetValue(camera) * (Matrix4x4)view.GetValue(camera);
			return CalculateFrustumPlanes(m);
		}

		static Plane MakePlane(Vector4 v)
		{
			Vector3 n = new Vector3(v.x, v.y, v.z);
			float mag = n.magnitude;
			Plane p = new Plane();
			p.normal = n / mag;
			p.distance = v.w / mag;
			return p;
		}

		/// <summary>True if the box is inside or crosses every plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			for (int i = 0; i < planes.Length; i++)
			{
				Vector3 n = planes[i].normal;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (Vector3.Dot(n, c) + planes[i].distance + r < 0f)
					return false;
			}
			return true;
		}
	}
}
