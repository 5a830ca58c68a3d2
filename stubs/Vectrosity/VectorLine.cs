// Stand-in for Vectrosity: VectorLine, a screen or world line's data (points, colour, width); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete,
		Points,
	}

	public enum Joins
	{
		Fill,
		Weld,
		None,
	}

	public class VectorLine
	{
		static Camera sCamera3D;

		public string name;
		public List<Vector2> points2;
		public List<Vector3> points3;
		public LineType lineType = LineType.Discrete;
		public Joins joins = Joins.None;
		public float lineWidth = 1f;
		public bool active = true;
		public Material material;
		public Texture texture;
		/// <summary>How many times Draw or Draw3D was called.</summary>
		public int drawCount;

		List<Color32> mColors = new List<Color32>();
		Color32 mColor = new Color32(255, 255, 255, 255);

		public VectorLine(string name, List<Vector2> points, float width)
			: this(name, points, width, LineType.Discrete, Joins.None) { }

		public VectorLine(string name, List<Vector2> points, float width, LineType lineType)
			: this(name, points, width, lineType, Joins.None) { }

		public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points2 = points ?? new List<Vector2>();
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		public VectorLine(string name, List<Vector3> points, float width)
			: this(name, points, width, LineType.Discrete, Joins.None) { }

		public VectorLine(string name, List<Vector3> points, float width, LineType lineType)
			: this(name, points, width, lineType, Joins.None) { }

		public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points3 = points ?? new List<Vector3>();
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		public bool is2D { get { return points2 != null; } }

		public int pointsCount { get { return points2 != null ? points2.Count : (points3 != null ? points3.Count : 0); } }

		/// <summary>Number of drawn segments: one per pair of points (discrete) or per neighbour (continuous).</summary>
		public int segmentCount
		{
			get
			{
				int n = pointsCount;
				if (lineType == LineType.Points) return n;
				if (lineType == LineType.Continuous) return Mathf.Max(n - 1, 0);
				return n / 2;
			}
		}

		public Color32 color
		{
			get { return mColor; }
			set { SetColor(value); }
		}

		/// <summary>The colour of each segment.</summary>
		public List<Color32> colors { get { return mColors; } }

		public void SetColor(Color32 color)
		{
			mColor = color;
			mColors.Clear();
			for (int i = 0; i < segmentCount; ++i) mColors.Add(color);
		}

		public void SetColor(Color32 color, int index)
		{
			while (mColors.Count <= index) mColors.Add(mColor);
			mColors[index] = color;
		}

		public void SetWidth(float width)
		{
			lineWidth = width;
		}

		/// <summary>
		/// In this stub Draw and Draw3D only add to drawCount and nothing is rendered, whereas
		/// Vectrosity's Draw and Draw3D build the line's mesh from its points and render it.
		/// </summary>
		public void Draw() { ++drawCount; }
		public void Draw3D() { ++drawCount; }

		/// <summary>Destroys the line and sets the reference to null.</summary>
		public static void Destroy(ref VectorLine line)
		{
			if (line == null) return;
			// This stub only marks the line inactive and drops its point lists, whereas
			// Vectrosity's Destroy also destroys the line's GameObject and mesh.
			line.active = false;
			line.points2 = null;
			line.points3 = null;
			line = null;
		}

		public static void Destroy(List<VectorLine> lines)
		{
			if (lines == null) return;
			for (int i = 0; i < lines.Count; ++i)
			{
				VectorLine l = lines[i];
				Destroy(ref l);
			}
			lines.Clear();
		}

		public static void SetCamera3D(Camera camera) { sCamera3D = camera; }

		public static Camera GetCamera3D() { return sCamera3D; }
	}
}
