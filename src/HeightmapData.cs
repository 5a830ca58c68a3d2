/*
 * Stores a grid of terrain heights in a flat array indexed x * resolutionZ + z, together with an
 * axis-aligned box whose XZ extent places the grid in world space and whose Y extent is recomputed
 * from the heights when needed. SetHeight and SetBounds mark the Y extent dirty, and only the
 * Bounds property refreshes it; internal methods read the raw field. Lookups range from integer
 * sample reads to bilinear and Hermite-based interpolation and normals. Raycasts walk the cells
 * crossed by a ray's XZ projection and test two triangles per cell. A cache object lets repeated
 * queries try the last hit cell first. Serialization covers a full binary layout read through a
 * reusable byte Buffer, a 16-bit quantized writer, a text dump and a run-length encoded additive
 * difference format.
 */
using System;
using System.Linq;
using System.IO;
using UnityEngine;

public class HeightmapData
{
	/// <summary>
	/// Upper limit on quantization steps per height unit in WriteBinaryCompact; a height range of
	/// 1000 would allow 65.535 steps per unit and is capped to 10.
	/// </summary>
	private const float kMaxCompactPrecision = 10f;

	/// <summary>
	/// Set by SetHeight and SetBounds and cleared by RecalculateBoundsY; only the Bounds getter
	/// checks it, so code reading the bounds field directly may see a stale Y extent.
	/// </summary>
	private bool boundsYDirty = false;

	private UnityEngine.Bounds bounds = new UnityEngine.Bounds();

	public int resolutionX;
	public int resolutionZ;
	/// <summary>
	/// Length resolutionX * resolutionZ; z varies fastest, so sample (x, z) sits at x * resolutionZ
	/// + z.
	/// </summary>
	private float[] heightmap;

	/// <summary>
	/// Leaves heightmap null; ReadBinary allocates it, and until then any method touching heights
	/// throws.
	/// </summary>
	public HeightmapData()
	{
	}

	public HeightmapData(int resolution_)
	{
		this.resolutionX = this.resolutionZ = resolution_;
		// The resolution getter returns resolutionX here because both axes were just set equal.
		this.heightmap = new float[resolution * resolution];
	}

	public HeightmapData(int resolutionX_, int resolutionZ_)
	{
		this.resolutionX = resolutionX_;
		this.resolutionZ = resolutionZ_;
		this.heightmap = new float[resolutionX * resolutionZ];
	}

	/// <summary>
	/// Copies the bounds struct and every height into a new array; boundsYDirty keeps its default
	/// of false.
	/// </summary>
	public HeightmapData(HeightmapData hd)
	{
		bounds = hd.bounds;
		resolutionX = hd.resolutionX;
		resolutionZ = hd.resolutionZ;
		heightmap = new float[resolutionX * resolutionZ];
		for (int i = 0; i < heightmap.Length; i++)
		{
			heightmap[i] = hd.heightmap[i];
		}
	}

	public HeightmapData(HeightmapData hd, int resolution_, int offsetX, int offsetZ)
		:this(hd, resolution_, resolution_, offsetX, offsetZ)
	{
	}

	/// <summary>
	/// Crops a resolutionX_ by resolutionZ_ window starting at sample (offsetX, offsetZ) of hd. The
	/// XZ bounds come from hd's world positions of the window's corner samples: with hd spanning
	/// 0..100 in X at 101 samples, offsetX 10 and width 21 give X from 10 to 30. The range checks
	/// only log, and they compare against hd.resolution, which is -1 for a non-square source.
	/// </summary>
	public HeightmapData(HeightmapData hd, int resolutionX_, int resolutionZ_, int offsetX, int offsetZ)
	{
		if (offsetX < 0 || offsetX + resolutionX_ > hd.resolution)
		{
			Debug.LogError("Invalid offsetX: " + offsetX);
		}
		if (offsetZ < 0 || offsetZ + resolutionZ_ > hd.resolution)
		{
			Debug.LogError("Invalid offsetZ: " + offsetZ);
		}

		float minX;
		float minZ;
		hd.GetWorldPosition2I(offsetX, offsetZ, out minX, out minZ);
		float maxX;
		float maxZ;
		hd.GetWorldPosition2I(offsetX + resolutionX_ - 1, offsetZ + resolutionZ_ - 1, out maxX, out maxZ);

		// bounds is still this instance's default here, so Y is zero until RecalculateBoundsY at
		// the end sets it from the copied heights.
		Vector3 min = new Vector3(minX, bounds.min.y, minZ);
		Vector3 max = new Vector3(maxX, bounds.max.y, maxZ);
		bounds = new Bounds(min, Vector3.zero);
		bounds.Encapsulate(max);

		resolutionX = resolutionX_;
		resolutionZ = resolutionZ_;
		heightmap = new float[resolutionX * resolutionZ];
		for (int x = 0; x < resolutionX; x++)
		{
			for (int z = 0; z < resolutionZ; z++)
			{
				SetHeight(x, z, hd.GetHeightI(offsetX + x, offsetZ + z));
			}
		}

		RecalculateBoundsY();
	}

	/// <summary>
	/// Recomputes the Y extent first if heights or bounds changed since the last recalculation, so
	/// callers always see heights enclosed.
	/// </summary>
	public Bounds Bounds
	{
		get
		{
			if (boundsYDirty)
			{
				RecalculateBoundsY();
			}
			return bounds;
		}
	}

	/// <summary>
	/// Only the XZ part of the argument survives: the dirty flag makes the next Bounds read replace
	/// Y with the range of the stored heights.
	/// </summary>
	public void SetBounds(Bounds bounds_)
	{
		bounds = bounds_;
		boundsYDirty = true;
	}

	public long MemoryUsed
	{
		get
		{
			// Estimate in bytes: four per height plus a fixed allowance for the bounds floats and
			// the integer fields.
			return heightmap.Length * sizeof(float) + sizeof(float) * 6 + sizeof(int) * 3;
		}
	}

	/// <summary>
	/// Square-only shortcut: the getter logs and returns -1 when X and Z differ, and the setter
	/// changes both counts without resizing heightmap.
	/// </summary>
	public int resolution
	{
		get
		{
			return AssertRectangular() ? resolutionX : -1;
		}
		set
		{
			resolutionX = resolutionZ = value;
		}
	}

	/// <summary>
	/// Logs and returns false whenever the X and Z resolutions differ.
	/// </summary>
	private bool AssertRectangular()
	{
		if (resolutionX != resolutionZ)
		{
			Debug.LogError("Terrain is non-square (" + resolutionX + "x" + resolutionZ + "). This method is not supported.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Scans every height for the minimum and maximum, then rewrites only the Y center and size.
	/// The 0.02 padding keeps flat terrain from getting a zero-height box; heights 3..7 give center
	/// y 5 and size 4.02. Needs a non-empty heightmap because it seeds from element 0.
	/// </summary>
	public void RecalculateBoundsY()
	{
		float minY = heightmap[0];
		float maxY = heightmap[0];
		foreach (var h in heightmap)
		{
			minY = Mathf.Min(minY, h);
			maxY = Mathf.Max(maxY, h);
		}
		Vector3 center = bounds.center;
		center.y = (minY + maxY) / 2f;
		bounds.center = center;
		Vector3 size = bounds.size;
		size.y = maxY - minY + 0.02f;
		bounds.size = size;
		boundsYDirty = false;
	}

	/// <summary>
	/// Uses the X spacing for both axes, so the result is correct only when X and Z samples share
	/// one spacing. Indices are not range-checked.
	/// </summary>
	public void GetWorldPosition2I(int x, int z, out float worldX, out float worldZ)
	{
		float sampleSize = GetSampleSizeX();
		Vector3 min = bounds.min;
		worldX = x * sampleSize + min.x;
		worldZ = z * sampleSize + min.z;
	}

	public Vector3 GetWorldPosition3I(int x, int z)
	{
		float sampleSize = GetSampleSizeX();
		Vector3 min = bounds.min;
		return new Vector3(x * sampleSize + min.x, GetHeightI(x, z), z * sampleSize + min.z);
	}

	public Vector3 GetWorldPosition3IClamped(int x, int z)
	{
		x = Mathf.Clamp(x, 0, resolutionX - 1);
		z = Mathf.Clamp(z, 0, resolutionZ - 1);
		return GetWorldPosition3I(x, z);
	}

	/// <summary>
	/// Edge samples lie on the bounds faces, so the spacing is size over (count - 1); a 100-unit
	/// width with 101 samples gives 1.
	/// </summary>
	public float GetSampleSizeX()
	{
		return bounds.size.x / (resolutionX - 1);
	}

	public float GetSampleSizeZ()
	{
		return bounds.size.z / (resolutionZ - 1);
	}

	/// <summary>
	/// Any write invalidates the cached Y extent.
	/// </summary>
	public void SetHeight(int x, int z, float h)
	{
		heightmap[x * resolutionZ + z] = h;
		boundsYDirty = true;
	}

	public float GetHeightI(int x, int z)
	{
		// No range check; an out-of-range z with a valid x reads a sample from a neighbouring row
		// instead of throwing.
		return heightmap[x * resolutionZ + z];
	}

	/// <summary>
	/// Clamps each index into the grid, so reads beyond an edge repeat the edge sample.
	/// </summary>
	public float GetHeightIClamped(int x, int z)
	{
		x = Mathf.Clamp(x, 0, resolutionX - 1);
		z = Mathf.Clamp(z, 0, resolutionZ - 1);

		return GetHeightI(x, z);
	}

	/// <summary>
	/// Bilinear interpolation: each axis is converted to a cell index and fraction, clamped so that
	/// ix + 1 and iz + 1 stay inside the grid. A position 2.25 samples in along X gives ix 2 and
	/// deltaX 0.25; positions outside the bounds get the edge values.
	/// </summary>
	public float GetHeight(float x, float z) {
        Vector3 boundMin = bounds.min;
        Vector3 boundMax = bounds.max;
        int ix;
        int iz;
        float deltaX;
        float deltaZ;

        WorldPositionToIndexClamped(x, boundMin.x, boundMax.x, resolutionX, out ix, out deltaX);
        WorldPositionToIndexClamped(z, boundMin.z, boundMax.z, resolutionZ, out iz, out deltaZ);

        return Mathf.Lerp(
            Mathf.Lerp(GetHeightI(ix, iz), GetHeightI(ix, iz + 1), deltaZ),
            Mathf.Lerp(GetHeightI(ix + 1, iz), GetHeightI(ix + 1, iz + 1), deltaZ),
            deltaX
        );
    }

    /// <summary>
    /// Gathers the 4x4 samples around the cell holding the position, interpolates each of the four
    /// X rows along Z with HermiteInterpolate, then interpolates those four results along X.
    /// Samples beyond the grid are produced by GetHeightOrEstimate.
    /// </summary>
    public float GetHeightTrilinear(float x, float z) {
        Vector3 boundMin = bounds.min;
        Vector3 boundMax = bounds.max;
        int ix;
        int iz;
        float deltaX;
        float deltaZ;

        WorldPositionToIndexClamped(x, boundMin.x, boundMax.x, resolutionX, out ix, out deltaX);
        WorldPositionToIndexClamped(z, boundMin.z, boundMax.z, resolutionZ, out iz, out deltaZ);

        float[,] ht = new float[4, 4];
        for (int i = 0; i < 4; i++) {
            // Outer rows and columns get a step pointing away from the cell, used only if that
            // sample falls off the grid; the inner two always lie inside because the clamped index
            // is at most resolution - 2.
            int dX = i == 0 ? -1 : i == 3 ? 1 : 0;
            for (int j = 0; j < 4; j++) {
                int dZ = j == 0 ? -1 : j == 3 ? 1 : 0;

                ht[i, j] = GetHeightOrEstimate(ix - 1 + i, iz - 1 + j, dX, dZ);
            }
        }

        float sampleSize = GetSampleSizeX();
        float[] q = new float[4];
        for (int i = 0; i < 4; i++) {
            q[i] = TrilinearInterpolation(ht[i, 0], ht[i, 1], ht[i, 2], ht[i, 3], deltaZ, sampleSize);
        }
        return TrilinearInterpolation(q[0], q[1], q[2], q[3], deltaX, sampleSize);
    }

    /// <summary>
    /// Interpolates between h1 and h2 with tangents taken as central differences of the neighbours.
    /// For heights 0, 1, 2, 3 both tangents are 1, and t 0.5 gives 1.5.
    /// </summary>
    private static float TrilinearInterpolation(float h0, float h1, float h2, float h3, float t, float sampleSize) {
        float gFirst = (h2 - h0) / 2f;
        float gLast = (h3 - h1) / 2f;
        return HermiteInterpolate(t, h1, gFirst, gLast, h2);
    }

    /// <summary>
    /// Cubic Hermite curve: t 0 returns p0 and t 1 returns p1, with m0 and m1 as slopes per unit of
    /// t. Tracing t 0.5, p0 1, p1 2, m0 = m1 = 1 gives weights 0.5, 0.125, -0.125, 0.5 and the
    /// result 1.5.
    /// </summary>
    public static float HermiteInterpolate(float t, float p0, float m0, float m1, float p1) {
        float t2 = t * t;
        float t3 = t2 * t;
        float h00 = 2f * t3 - 3f * t2 + 1f;
        float h10 = t3 - 2f * t2 + t;
        float h01 = t3 - t2;
        float h11 = -2f * t3 + 3f * t2;
        return h00 * p0 + h10 * m0 + h01 * m1 + h11 * p1;
    }

    /// <summary>
    /// Off-grid samples are extrapolated linearly from the two samples stepping back inward: 2 *
    /// h(one back) - h(two back). If the edge sample is 5 and the next inward is 4, the estimate is
    /// 6. Both axes step back when a corner is off-grid.
    /// </summary>
    private float GetHeightOrEstimate(int x, int z, int dx, int dz) {
        if (x >= 0 && x < resolutionX && z >= 0 && z < resolutionZ)
            return GetHeightI(x, z);
        return GetHeightI(x - dx, z - dz) * 2f - GetHeightI(x - dx * 2, z - dz * 2);
    }

    /// <summary>
    /// Box average over a (2 * stepSize + 1)-wide square, clipped at the grid edges and divided by
    /// the samples actually counted; stepSize 1 at a corner averages 4 samples. A negative stepSize
    /// counts none and yields 0/0, which is NaN.
    /// </summary>
    public float GetSmoothedHeightI(int x, int z, int stepSize)
	{
		int xMin = Mathf.Max(x - stepSize, 0);
		int xMax = Mathf.Min(x + stepSize, resolutionX - 1);
		int zMin = Mathf.Max(z - stepSize, 0);
		int zMax = Mathf.Min(z + stepSize, resolutionZ - 1);
		float h = 0f;
		int size = 0;
		for (int i = xMin; i <= xMax; ++i)
		{
			for (int j = zMin; j <= zMax; ++j)
			{
				h += GetHeightI(i, j);
				++size;
			}
		}
		return h / size;
	}

	/// <summary>
	/// Samples bilinear heights at the point and at four neighbours d = step * spacing away, builds
	/// the four arm vectors and crosses adjacent pairs. In this order the crosses point downward,
	/// so a flat surface sums to (0, -4, 0), and the negation returns (0, 1, 0).
	/// </summary>
	public Vector3 GetNormal(float x, float z, int step)
	{
		float d = GetSampleSizeX() * step;
		float c = GetHeight(x, z);
		float h1 = GetHeight(x - d, z);
		float h2 = GetHeight(x + d, z);
		float h3 = GetHeight(x, z - d);
		float h4 = GetHeight(x, z + d);
		Vector3 a1 = new Vector3(-d, h1 - c, 0f);
		Vector3 a2 = new Vector3(d, h2 - c, 0f);
		Vector3 a3 = new Vector3(0, h3 - c, -d);
		Vector3 a4 = new Vector3(0, h4 - c, d);
		Vector3 n1 = Vector3.Cross(a1, a3).normalized;
		Vector3 n2 = Vector3.Cross(a3, a2).normalized;
		Vector3 n3 = Vector3.Cross(a2, a4).normalized;
		Vector3 n4 = Vector3.Cross(a4, a1).normalized;

		return -(n1 + n2 + n3 + n4).normalized;
	}

	/// <summary>
	/// Central differences over ±s samples. The constructed vector expands the cross product a4 ×
	/// a1. A slope rising one unit per unit along X gives (-1, 1, 0) normalized. All four reads
	/// must lie inside the grid.
	/// </summary>
	public Vector3 GetNormalFastI(int x, int z, int s)
	{
		float h1 = GetHeightI(x - s, z);
		float h2 = GetHeightI(x + s, z);
		float h3 = GetHeightI(x, z - s);
		float h4 = GetHeightI(x, z + s);
		float d = s * GetSampleSizeX() * 2;
		Vector3 a1 = new Vector3(d, h2 - h1, 0f);
		Vector3 a4 = new Vector3(0, h4 - h3, d);
		Vector3 normal = new Vector3(-a4.z * a1.y, a4.z * a1.x, -a4.y * a1.x).normalized;
		return normal;
	}

	/// <summary>
	/// Same computation with clamped reads, so samples past an edge repeat the edge height.
	/// </summary>
	public Vector3 GetNormalIClamped(int x, int z, int s)
	{
		float h1 = GetHeightIClamped(x - s, z);
		float h2 = GetHeightIClamped(x + s, z);
		float h3 = GetHeightIClamped(x, z - s);
		float h4 = GetHeightIClamped(x, z + s);
		float d = s * GetSampleSizeX() * 2;
		Vector3 a1 = new Vector3(d, h2 - h1, 0f);
		Vector3 a4 = new Vector3(0, h4 - h3, d);
		Vector3 normal = new Vector3(-a4.z * a1.y, a4.z * a1.x, -a4.y * a1.x).normalized;
		return normal;
	}

	/// <summary>
	/// Tests the cell's two triangles: the first anchored at sample (x, z) with edges toward (x +
	/// 1, z) and (x, z + 1), the second anchored at (x + 1, z + 1) with edges back toward those
	/// two. It records only the cell, not the hit point, and needs x + 1 and z + 1 inside the grid.
	/// </summary>
	public bool RaycastWithQuad(int x, int z, Ray ray, ref RaycastResultCache outRaycastResult)
	{
		float sampleSize = GetSampleSizeX();
		Vector3 c = GetWorldPosition3I(x, z);
		float h1 = GetHeightI(x, z);
		float h2 = GetHeightI(x + 1, z);
		float h3 = GetHeightI(x + 1, z + 1);
		float h4 = GetHeightI(x, z + 1);
		c.y = h1;
		Vector3 a1 = new Vector3(sampleSize, h2 - h1, 0f);
		Vector3 a2 = new Vector3(0, h4 - h1, sampleSize);
		if (RaycastToTriangleWithoutPosition(c, a1, a2, ray))
		{
			outRaycastResult.triangleX = x;
			outRaycastResult.triangleZ = z;
			return true;
		}
		Vector3 nc = new Vector3(c.x + sampleSize, h3, c.z + sampleSize);
		a1 = new Vector3(-sampleSize, h4 - h3, 0f);
		a2 = new Vector3(0, h2 - h3, -sampleSize);
		if (RaycastToTriangleWithoutPosition(nc, a1, a2, ray))
		{
			outRaycastResult.triangleX = x;
			outRaycastResult.triangleZ = z;
			return true;
		}
		return false;
	}

	/// <summary>
	/// vector gives the direction, and its end point also limits the vertical search. The cache
	/// must be non-null because it is written unconditionally below. A cached hit on this heightmap
	/// is retried on its own cell, then the X neighbours, then the Z neighbours. The guards keep
	/// each neighbour cell's far corner inside the grid.
	/// </summary>
	public bool Raycast(Vector3 origin, Vector3 vector, ref RaycastResultCache outRaycastResult)
	{
		Ray ray = new Ray(origin, vector);
		if (outRaycastResult != null && outRaycastResult.heightmap == this)
		{
			bool res = RaycastWithQuad(outRaycastResult.triangleX, outRaycastResult.triangleZ, ray, ref outRaycastResult);
			if (!res && outRaycastResult.triangleX + 2 < resolutionX)
			{
				res = RaycastWithQuad(outRaycastResult.triangleX + 1, outRaycastResult.triangleZ, ray, ref outRaycastResult);
			}
			if (!res && outRaycastResult.triangleX > 0)
			{
				res = RaycastWithQuad(outRaycastResult.triangleX - 1, outRaycastResult.triangleZ, ray, ref outRaycastResult);
			}
			if (!res && outRaycastResult.triangleZ + 2 < resolutionZ)
			{
				res = RaycastWithQuad(outRaycastResult.triangleX, outRaycastResult.triangleZ + 1, ray, ref outRaycastResult);
			}
			if (!res && outRaycastResult.triangleZ > 0)
			{
				res = RaycastWithQuad(outRaycastResult.triangleX, outRaycastResult.triangleZ - 1, ray, ref outRaycastResult);
			}
			if (res)
			{
				return true;
			}
		}
		// Cleared before the full walk, so a miss leaves the cache unusable and only a new hit
		// makes it valid again.
		outRaycastResult.heightmap = null;
		Vector3 c = origin;
		// An origin outside the box is moved to where the ray enters it; if the ray never enters,
		// nothing can be hit. This reads the raw bounds field, so its Y extent is whatever was
		// last computed or set.
		if (!bounds.Contains(origin))
		{
			float enter;
			if (!bounds.IntersectRay(ray, out enter))
			{
				return false;
			}
			c += ray.direction * enter;
		}

		Vector2 v2 = new Vector2(ray.direction.x, ray.direction.z);
		// Angle of the XZ direction from +X in [0, π]; at most π/2 means travel toward +X.
		float theta = Mathf.Acos(v2.normalized.x);

		// determine starting position in our coordiated frame
		int ix, iz;
		float dx, dz;
		// Clamped starting cell and fractional offset, then converted from sample fractions to
		// world distances inside the cell.
		WorldPositionToIndexClamped(c.x, bounds.min.x, bounds.max.x, resolutionX, out ix, out dx);
		WorldPositionToIndexClamped(c.z, bounds.min.z, bounds.max.z, resolutionZ, out iz, out dz);
		float sampleSize = GetSampleSizeX();
		dx *= sampleSize;
		dz *= sampleSize;

		// Unity's Mathf.Sign returns 1 for zero, so the Z step is never 0.
		int thetaSquadrant = (theta <= Math.PI / 2) ? 1 : -1;
		int zSquadrant = (int) Mathf.Sign(ray.direction.z);
		// The offsets become distances from the entry edge along the travel direction, so
		// sampleSize - dx is what remains to the exit edge. With spacing 2, dx 0.5 and travel
		// toward -X, dx becomes 1.5 and 0.5 remains.
		dx = thetaSquadrant == 1 ? dx : sampleSize - dx;
		dz = zSquadrant == 1 ? dz : sampleSize - dz;

		// The angle folded into [0, π/2], so its tangent is |dz/dx| of the XZ direction: the Z
		// distance covered per unit of X.
		float thetaRaySlim = Mathf.Tan(thetaSquadrant == 1 ? theta : (float) (Math.PI - theta));
		// Height change per unit of horizontal travel along each axis; a near-zero horizontal
		// component uses a huge value with the sign of y, so a steep ray gets a wide tolerance.
		float dydx = Mathf.Abs(ray.direction.x) > 0.00001f ? ray.direction.y / Mathf.Abs(ray.direction.x) : 100000000f * Mathf.Sign(ray.direction.y);
		float dydz = Mathf.Abs(ray.direction.z) > 0.00001f ? ray.direction.y / Mathf.Abs(ray.direction.z) : 100000000f * Mathf.Sign(ray.direction.y);
		// Twice the largest height change the ray can make across one cell; a cell is tested only
		// when the tracked ray height is within this margin of the cell's height range.
		float rayMaxGrad = Mathf.Max(Mathf.Abs(dydx), Mathf.Abs(dydz)) * sampleSize;
		rayMaxGrad *= 2f; // for safety

		float by0 = bounds.min.y;
		float by1 = bounds.max.y;
		float ry = c.y;

		// World corner of the current cell, moved in step with ix and iz so triangle anchors need
		// no recomputation.
		Vector3 position = GetWorldPosition3I(ix, iz);
		float yDirSgn = Mathf.Sign(vector.y);
		// End height of the segment origin + vector, multiplied by the direction sign so one
		// comparison works for rising and falling rays. Origin y 10 and vector y -4 give -6; a
		// tracked height of 5 becomes -5, which is above -6, and the walk stops.
		float maxYEndSl = (origin.y + vector.y) * yDirSgn;
		// Cell indices must stay within 0..resolution - 2 so the corner at +1 exists.
		while (ix < (resolutionX - 1) && ix >= 0 && iz < (resolutionZ - 1) && iz >= 0)
		{
			float h1 = GetHeightI(ix, iz);
			float h2 = GetHeightI(ix + 1, iz);
			float h3 = GetHeightI(ix + 1, iz + 1);
			float h4 = GetHeightI(ix, iz + 1);
			// Both triangles lie between the lowest and highest of the four corner heights, so
			// these bound where a hit is possible.
			float hmin = Mathf.Min(Mathf.Min(h1, h4), Mathf.Min(h2, h3));
			float hmax = Mathf.Max(Mathf.Max(h1, h4), Mathf.Max(h2, h3));

			// while we are in the maximum upper/lower gradient range
			// we check the whole line of quad
			if (ry >= hmin - rayMaxGrad && ry <= hmax + rayMaxGrad)
			{
				position.y = h1;
				Vector3 a1 = new Vector3(sampleSize, h2 - h1, 0f);
				Vector3 a4 = new Vector3(0, h4 - h1, sampleSize);

				if (RaycastToTriangleWithoutPosition(position, a1, a4, ray))
				{
					outRaycastResult.triangleX = ix;
					outRaycastResult.triangleZ = iz;
					outRaycastResult.heightmap = this;
					return true;
				}

				Vector3 nc = new Vector3(position.x + sampleSize, h3, position.z + sampleSize);
				a1 = new Vector3(-sampleSize, h4 - h3, 0f);
				a4 = new Vector3(0, h2 - h3, -sampleSize);

				if (RaycastToTriangleWithoutPosition(nc, a1, a4, ray))
				{
					outRaycastResult.triangleX = ix;
					outRaycastResult.triangleZ = iz;
					outRaycastResult.heightmap = this;
					return true;
				}
			}

			// Z distance the ray covers before reaching the next X edge. If that is less than the
			// Z distance left, the X edge is crossed first. With spacing 1, dx 0, dz 0.5 and
			// tangent 1, the value 1 is not less than 0.5, so the walk steps in Z and dx grows by
			// 0.5.
			float toBorderX = thetaRaySlim * (sampleSize - dx);
			if (toBorderX < sampleSize - dz)
			{
				ix += thetaSquadrant;
				position.x += sampleSize * thetaSquadrant;
				// The tracked ray height advances by the slope times the X distance just crossed.
				ry += dydx * (sampleSize - dx);

				dx = 0;
				dz += toBorderX;
			}
			else
			{
				iz += zSquadrant;
				position.z += sampleSize * zSquadrant;
				ry += dydz * (sampleSize - dz);

				// Inverse conversion: the X distance covered while crossing the remaining Z
				// distance.
				toBorderX = (sampleSize - dz) / thetaRaySlim;
				dz = 0;
				dx += toBorderX;
			}

			// break if out of scope
			if (ry + rayMaxGrad < by0 || ry - rayMaxGrad > by1)
			{
				break;
			}

			// break if current y is too high/low in its octant
			if (ry * yDirSgn > maxYEndSl)
			{
				break;
			}
		}
		return false;
	}

    /// <summary>
    /// Same cell walk without the cache and without the segment-end cutoff. Both triangles of a
    /// candidate cell are tested for their hit points, and the nearer hit is returned. position is
    /// zero on a miss.
    /// </summary>
    public bool Raycast(Ray ray, out Vector3 position)
	{
		position = Vector3.zero;
		float outOffset = 0f;
		Vector3 c = ray.origin;

		if (!bounds.Contains(ray.origin))
		{
			float enter;
			if (!bounds.IntersectRay(ray, out enter))
			{
				return false;
			}
			c += ray.direction * enter;
		}

		Vector2 v2 = new Vector2(ray.direction.x, ray.direction.z);
		float theta = Mathf.Acos(v2.normalized.x);

		// determine starting position in our coordiated frame
		int ix, iz;
		float dx, dz;
		WorldPositionToIndexClamped(c.x, bounds.min.x, bounds.max.x, resolutionX, out ix, out dx);
		WorldPositionToIndexClamped(c.z, bounds.min.z, bounds.max.z, resolutionZ, out iz, out dz);
		float sampleSize = GetSampleSizeX();
		dx *= sampleSize;
		dz *= sampleSize;

		int s0 = theta <= Math.PI / 2 ? 1 : -1;
		int s2 = (int) Mathf.Sign(ray.direction.z);
		dx = s0 == 1 ? dx : sampleSize - dx;
		dz = s2 == 1 ? dz : sampleSize - dz;

		float thetaSlim = Mathf.Tan(s0 == 1 ? theta : (float) (Math.PI - theta));
		float dydx = Mathf.Abs(ray.direction.x) > 0.00001f ? ray.direction.y / Mathf.Abs(ray.direction.x) : 100000000f * Mathf.Sign(ray.direction.y);
		float dydz = Mathf.Abs(ray.direction.z) > 0.00001f ? ray.direction.y / Mathf.Abs(ray.direction.z) : 100000000f * Mathf.Sign(ray.direction.y);
		float rayMaxGrad = Mathf.Max(Mathf.Abs(dydx), Mathf.Abs(dydz)) * sampleSize;
		rayMaxGrad *= 2f; // for safety

		float by0 = bounds.min.y;
		float by1 = bounds.max.y;
		float ry = c.y;

		Vector3 b = GetWorldPosition3I(ix, iz);
		while (ix < (resolutionX - 1) && ix >= 0 && iz < (resolutionZ - 1) && iz >= 0)
		{
			float h1 = GetHeightI(ix, iz);
			float h2 = GetHeightI(ix + 1, iz);
			float h3 = GetHeightI(ix + 1, iz + 1);
			float h4 = GetHeightI(ix, iz + 1);
			float hmin = Mathf.Min(Mathf.Min(h1, h4), Mathf.Min(h2, h3));
			float hmax = Mathf.Max(Mathf.Max(h1, h4), Mathf.Max(h2, h3));

			// while we are in the maximum upper/lower gradient range
			// we check the whole line of quad
			if (ry >= hmin - rayMaxGrad && ry <= hmax + rayMaxGrad)
			{
				bool intersectionFound = false;
				Vector3 position0 = default(Vector3);
				float distance1 = 0;

				b.y = h1;
				Vector3 a1 = new Vector3(sampleSize, h2 - h1, 0f);
				Vector3 a4 = new Vector3(0, h4 - h1, sampleSize);

				if (RaycastToTriangle(b, a1, a4, ray, out position, out outOffset))
				{
					intersectionFound = true;
					position0 = position;
					distance1 = outOffset;
				}

				Vector3 nc = new Vector3(b.x + sampleSize, h3, b.z + sampleSize);
				a1 = new Vector3(-sampleSize, h4 - h3, 0f);
				a4 = new Vector3(0, h2 - h3, -sampleSize);

				if (RaycastToTriangle(nc, a1, a4, ray, out position, out outOffset))
				{
					// When both triangles are hit, the smaller ray distance wins; distances 3 and
					// 5 keep the first triangle's point.
					if (intersectionFound && outOffset > distance1)
					{
						position = position0;
					}
					return true;
				}
				
				if (intersectionFound)
				{
					position = position0;
					return true;
				}
			}

			float toBorderX = thetaSlim * (sampleSize - dx);
			if (toBorderX < sampleSize - dz)
			{
				ix += s0;
				b.x += sampleSize * s0;
				ry += dydx * (sampleSize - dx);

				dx = 0;
				dz += toBorderX;
			}
			else
			{
				iz += s2;
				b.z += sampleSize * s2;
				ry += dydz * (sampleSize - dz);

				toBorderX = (sampleSize - dz) / thetaSlim;
				dz = 0;
				dx += toBorderX;
			}

			// break if out of scope
			if (ry + rayMaxGrad < by0 || ry - rayMaxGrad > by1)
			{
				break;
			}
		}
		position = Vector3.zero;
		return false;
	}

    /// <summary>
    /// Möller–Trumbore ray–triangle test with vertex v1 and edge vectors e1, e2. A near-zero
    /// determinant means the ray is parallel to the triangle plane. u and v are barycentric
    /// coordinates that must lie inside the triangle. The final check keeps only hits in front of
    /// the origin.
    /// </summary>
    private static bool RaycastToTriangleWithoutPosition(Vector3 v1, Vector3 e1, Vector3 e2, Ray ray) {
        Vector3 q = Vector3.Cross(ray.direction, e2);
        Vector3 s, r;
        float a = Vector3.Dot(e1, q);
        if (a > -1e-06f && a < 1e-06f)
            return false;
        float f = 1f / a;
        r = ray.origin - v1;
        float u = Vector3.Dot(r, q) * f;
        if (u < 0f || u > 1f)
            return false;
        s = Vector3.Cross(r, e1);
        float v = Vector3.Dot(ray.direction, s) * f;
        if (v < 0f || u + v > 1f)
            return false;
        // At this stage we can compute t to find out where 
        // the intersection point is on the line.
        float t = Vector3.Dot(e2, s) * f;
        if (t > 1e-06f)
            return true;
        return false;
    }

    /// <summary>
    /// Same test, additionally returning the distance along the ray and the hit point. Unity
    /// normalizes Ray directions, so the distance is in world units.
    /// </summary>
    private static bool RaycastToTriangle(Vector3 v1, Vector3 e1, Vector3 e2, Ray ray, out Vector3 position, out float distance) {
        position = Vector3.zero;
        distance = 0f;
        Vector3 q = Vector3.Cross(ray.direction, e2);
        Vector3 s, r;
        float a = Vector3.Dot(e1, q);
        if (a > -1e-06f && a < 1e-06f)
            return false;
        float f = 1f / a;
        r = ray.origin - v1;
        float u = Vector3.Dot(r, q) * f;
        if (u < 0f || u > 1f)
            return false;
        s = Vector3.Cross(r, e1);
        float v = Vector3.Dot(ray.direction, s) * f;
        if (v < 0f || u + v > 1f)
            return false;
        // At this stage we can compute t to find out where 
        // the intersection point is on the line.
        distance = Vector3.Dot(e2, s) * f;
        if (distance > 1e-06f)
        {
            position = ray.origin + ray.direction * distance;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps index in 0..resolution - 2 so index + 1 is valid. Coordinates below the range snap to
    /// the first sample. Coordinates at or beyond the last sample become index resolution - 2 with
    /// delta 1; with resolution 5, a raw index of 4.0 becomes 3 with delta 1.
    /// </summary>
    private static void WorldPositionToIndexClamped(float p, float pMin, float pMax, int resolution, out int index, out float delta)
	{
		WorldPositionToIndex(p, pMin, pMax, resolution, out index, out delta);
		if (index < 0)
		{
			index = 0;
			delta = 0;
		}
		else if (index >= resolution - 1)
		{
			index = resolution - 2;
			delta = 1;
		}
	}

	/// <summary>
	/// Linear map to a fractional sample position. For range 0..100 with 101 samples, p 25.5 gives
	/// index 25 and delta 0.5; positions below pMin give negative indices with delta still in [0,
	/// 1).
	/// </summary>
	private static void WorldPositionToIndex(float p, float pMin, float pMax, int resolution, out int index, out float delta)
	{
		float x = (p - pMin) / (pMax - pMin) * (resolution - 1);
		index = Mathf.FloorToInt(x);
		delta = x - index;
	}

	/// <summary>
	/// Unclamped index lookup; with validate set, it logs each coordinate whose remainder exceeds
	/// 1e-4 of a sample, meaning it lies off a sample.
	/// </summary>
	public void WorldPositionToIndex(float x, float z, out int ix, out int iz, bool validate)
	{
		// Note: this function does not check if the x and z are actually
		// inside the bounds.
		float deltaX, deltaZ;
		Vector3 boundMin = bounds.min;
		Vector3 boundMax = bounds.max;
		WorldPositionToIndex(x, boundMin.x, boundMax.x, resolutionX, out ix, out deltaX);
		WorldPositionToIndex(z, boundMin.z, boundMax.z, resolutionZ, out iz, out deltaZ);

		if (validate)
		{
			ValidateMapping(x, deltaX);
			ValidateMapping(z, deltaZ);
		}
	}

	private static void ValidateMapping(float c, float f)
	{
		if (Mathf.Abs(f) > 1e-4f)
		{
			Debug.LogError("Coordinate " + c + " does not map to int index (remainder: " + f + ")");
		}
	}

	/// <summary>
	/// Swaps sample row x with row resolutionX - 1 - x. An odd count leaves the middle row in
	/// place, and bounds are untouched since the set of heights is unchanged.
	/// </summary>
	public void MirrorX()
	{
		for (int x = 0; x < resolutionX / 2; x++)
		{
			for (int z = 0; z < resolutionZ; z++)
			{
				Swap(ref heightmap[x * resolutionZ + z], ref heightmap[(resolutionX - x - 1) * resolutionZ + z]);
			}
		}
	}

	/// <summary>
	/// Reverses each row along Z in place, with the same middle-sample and bounds behaviour as
	/// MirrorX.
	/// </summary>
	public void MirrorZ()
	{
		for (int x = 0; x < resolutionX; x++)
		{
			for (int z = 0; z < resolutionZ / 2; z++)
			{
				Swap(ref heightmap[x * resolutionZ + z], ref heightmap[x * resolutionZ + (resolutionZ - z - 1)]);
			}
		}
	}

	/// <summary>
	/// Writes one "x,z,y" line per sample with x outermost. The loops use resolution, so a
	/// non-square grid logs an error and writes no lines.
	/// </summary>
	public void Write(string filePath)
	{
		using (var file = new StreamWriter(filePath))
		{
			for (int x = 0; x < resolution; x++)
			{
				for (int z = 0; z < resolution; z++)
				{
					Vector3 position = GetWorldPosition3I(x, z);
					file.Write(position.x);
					file.Write(',');
					file.Write(position.z);
					file.Write(',');
					file.WriteLine(position.y);
				}
			}
		}
	}

	public static void Swap<T>(ref T x, ref T y) {
		T t = y;
		y = x;
		x = t;
	}

	/// <summary>
	/// Reusable scratch array for ReadFloats, so repeated reads need no per-call allocation.
	/// </summary>
	public class Buffer
	{
		byte[] buffer_;
		public Buffer(int size = 513 * 513 * 2)
		{
			buffer_ = new byte[size];
		}

		/// <summary>
		/// Reads through the scratch array in chunks of at most its length and block-copies each
		/// chunk into values at the matching byte offset. 4000 bytes with a 1024-byte buffer take
		/// chunks of 1024, 1024, 1024 and 928.
		/// </summary>
		public void ReadFloats(BinaryReader reader, float[] values)
		{
			int bytes = values.Length * sizeof(float);
			int rest = 0;
			while (rest < bytes)
			{
				int b = Mathf.Min(buffer_.Length, bytes - rest);
				reader.Read(buffer_, 0, b);
				System.Buffer.BlockCopy(buffer_, 0, values, rest, b);
				rest += buffer_.Length;
			}
		}
	}

	/// <summary>
	/// Each pair is written at the head of its format and checked by ReadIdAndVersion on read.
	/// </summary>
	private const int kBinaryFileId = 0x4D;
	private const int kBinaryVersion = 3;
	private const int kAdditiveHeightmapFileId = 2637;
	private const int kAdditiveHeightmapVersion = 3;

	public void ReadBinary(string filePath, Buffer buffer)
	{
		using (var file = File.Open(filePath, FileMode.Open))
		using (var reader = new BinaryReader(file))
		{
			ReadBinary(reader, buffer);
		}
	}

	/// <summary>
	/// Matches the WriteBinary layout: four ints (id, version, two resolutions), six floats of
	/// bounds and four bytes per height; a 3x3 grid gives 16 + 24 + 36 = 76 bytes.
	/// </summary>
	public static int GetBinaryFileSize(int resolutionX, int resolutionZ)
	{
		return 4 * 4 /* id, version, resolution */ + 3 * 4 /* bounds center */ + 3 * 4 /* bounds size */ + resolutionX * resolutionZ * 4 /* heightmap */;
	}

	/// <summary>
	/// Reads two ints. On an id mismatch it returns before reading the version, so only four bytes
	/// have been consumed.
	/// </summary>
	public static bool ReadIdAndVersion(BinaryReader reader, int id, int version, string name)
	{
		int fileId = reader.ReadInt32();
		if (fileId != id)
		{
			Debug.LogError(name + " file id mismatch: got " + fileId.ToString("X") + ", expected " + id.ToString("X"));
			return false;
		}
		fileId = reader.ReadInt32();
		if (fileId != version)
		{
			Debug.LogError(name + " version mismatch: got " + fileId + ", expected " + version);
			return false;
		}
		return true;
	}

	/// <summary>
	/// On a header mismatch the object is left unchanged. Otherwise it reads resolutions, bounds
	/// center then size, and the heights, reusing the existing array when the sample count matches.
	/// The Y extent comes from the file.
	/// </summary>
	public void ReadBinary(BinaryReader reader, Buffer buffer)
	{
		if (!ReadIdAndVersion(reader, kBinaryFileId, kBinaryVersion, "HeightmapData"))
		{
			return;
		}
		resolutionX = reader.ReadInt32();
		resolutionZ = reader.ReadInt32();
		bounds = new Bounds(ReadBinaryVector3(reader), ReadBinaryVector3(reader));
		int l = resolutionX * resolutionZ;
		if (heightmap == null || l != heightmap.Length)
		{
			heightmap = new float[l];
		}
		buffer.ReadFloats(reader, heightmap);
	}

	private static Vector3 ReadBinaryVector3(BinaryReader reader)
	{
		return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	public void WriteBinary(string filePath)
	{
		using (var file = File.Open(filePath, FileMode.Create))
		using (var writer = new BinaryWriter(file))
		{
			WriteBinary(writer);
		}
	}

	/// <summary>
	/// Header is min, max, steps per unit and bounds width, followed by one ushort per sample:
	/// round((h - min) * precision). The precision is capped so the largest value fits 16 bits. A
	/// range of 100 gives 655.35, capped to 10, so a height of min + 12.34 is stored as 123. Flat
	/// terrain divides by zero to infinity, is capped to 10, and stores all zeros.
	/// </summary>
	public void WriteBinaryCompact(string filePath)
	{
		using (var file = File.Open(filePath, FileMode.Create))
		using (var writer = new BinaryWriter(file))
		{
			float minHeight = heightmap.Min();
			float maxHeight = heightmap.Max();
			writer.Write(minHeight);
			writer.Write(maxHeight);
			float range = maxHeight - minHeight;
			float precision = 65535f / range;
			precision = Mathf.Min(kMaxCompactPrecision, precision);
			writer.Write(precision);
			writer.Write(Bounds.size.x);
			foreach (var f in heightmap)
			{
				ushort value = (ushort) Mathf.RoundToInt((f - minHeight) * precision);
				writer.Write(value);
			}
		}
	}

	/// <summary>
	/// Goes through the Bounds property so a dirty Y extent is recomputed before it is written.
	/// </summary>
	public void WriteBinary(BinaryWriter writer)
	{
		writer.Write(kBinaryFileId);
		writer.Write(kBinaryVersion);
		writer.Write(resolutionX);
		writer.Write(resolutionZ);
		Bounds b = Bounds;
		WriteBinary(writer, b.center);
		WriteBinary(writer, b.size);
		foreach (var f in heightmap)
		{
			writer.Write(f);
		}
	}

	public static void WriteBinary(BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}

	public void Downsample(int newResolution)
	{
		Downsample(newResolution, newResolution);
	}

	/// <summary>
	/// Keeps every scale-th sample on both axes. It requires (resolution - 1) to be divisible by
	/// (new - 1) and the same factor on both axes; 513 to 129 keeps samples 0, 4, ..., 512. The
	/// corner samples survive, so the XZ extent stays valid, but the Y extent is not marked for
	/// recalculation.
	/// </summary>
	public void Downsample(int newResolutionX, int newResolutionZ)
	{
		if (resolutionX == newResolutionX && resolutionZ == newResolutionZ)
		{
			return;
		}
		if (!ValidateResolutionDownscale(resolutionX, newResolutionX, "X")
			|| !ValidateResolutionDownscale(resolutionZ, newResolutionZ, "Z"))
		{
			return;
		}
		int scaleX = (resolutionX - 1) / (newResolutionX - 1);
		int scaleZ = (resolutionZ - 1) / (newResolutionZ - 1);
		if (scaleX != scaleZ)
		{
			Debug.LogError("Downscale on X and Z axes is not the same (" + scaleX + " != " + scaleZ + ")");
			return;
		}
		var newHeightmap = new float[newResolutionX * newResolutionZ];
		for (int x = 0; x < newResolutionX; x++)
		{
			for (int z = 0; z < newResolutionZ; z++)
			{
				newHeightmap[x * newResolutionZ + z] = GetHeightI(x * scaleX, z * scaleZ);
			}
		}

		resolutionX = newResolutionX;
		resolutionZ = newResolutionZ;
		heightmap = newHeightmap;
	}

	private static bool ValidateResolutionDownscale(int resolution, int newResolution, string name)
	{
		// A new resolution of 1 makes the modulo divide by zero and throw.
		if ((resolution - 1) % (newResolution - 1) != 0)
		{
			Debug.LogError("Terrain resolution (" + name + ") " + resolution + " can not be downsampled to " + newResolution);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reads one byte per sample, quantized over [minDiff, maxDiff]. A byte equal to the quantized
	/// zero is followed by a ushort run length of samples left unchanged. With range -2..2, zero
	/// quantizes to 127, and byte 191 adds about 0.996. addData false subtracts instead. The
	/// resolution must equal the square resolution. The bounds Y center and extent are shifted
	/// directly, without marking them dirty.
	/// </summary>
	public void ReadAndApplyAdditiveHeightmapData(BinaryReader reader, bool addData)
	{
		if (!ReadIdAndVersion(reader, kAdditiveHeightmapFileId, kAdditiveHeightmapVersion, "Advanced HeightmapData"))
		{
			return;
		}
		int res = reader.ReadInt32();
		if (res != resolution)
		{
			Debug.LogError("Resolution mismatch: " + res + " != " + resolution);
			return;
		}
		float minDiff = reader.ReadSingle();
		float maxDiff = reader.ReadSingle();
		float diff = maxDiff - minDiff;
		// it's easier just to cache the number and apply it below
		float multi = addData ? 1f : -1f;
		byte minByte = (byte) (diff == 0 ? 0 : ((-minDiff / diff) * 255));
		for (int i = 0; i < heightmap.Length; i++)
		{
			byte b = reader.ReadByte();
			if (b == minByte)
			{
				ushort count = reader.ReadUInt16();
				// Combined with the loop increment, this skips count samples; a run of 5 at index
				// 10 resumes at 15.
				i += count - 1;
			}
			else
			{
				heightmap[i] += (minDiff + (b / 255f) * diff) * multi;
			}
		}
		Vector3 c = bounds.center;
		c.y += (maxDiff + minDiff) / 2f * multi;
		bounds.center = c;
		Vector3 e = bounds.extents;
		e.y += (maxDiff - minDiff) / 2f * multi;
		bounds.extents = e;
	}

	/// <summary>
	/// Encoder for the format read above. Consecutive samples whose byte equals zero's byte are
	/// written as that byte plus a ushort count, at most 65535 per run; any other sample is one
	/// byte. Differences must lie within [minDiff, maxDiff] for the byte cast to land in 0..255.
	/// Nonzero values that quantize to zero's byte are treated as unchanged.
	/// </summary>
	public static void WriteAdditiveHeightmapData(BinaryWriter writer, float[] heightmapDifference, float minDiff, float maxDiff, int resolution)
	{
		float diff = maxDiff - minDiff;
		writer.Write(kAdditiveHeightmapFileId);
		writer.Write(kAdditiveHeightmapVersion);
		writer.Write(resolution);
		writer.Write(minDiff);
		writer.Write(maxDiff);

		int i = 0;
		byte startWith = (byte) ((0 - minDiff) / diff * 255);
		while (i < heightmapDifference.Length)
		{
			byte b = (byte) ((heightmapDifference[i] - minDiff) / diff * 255);
			if (b == startWith)
			{
				int count = 0;
				while (i < heightmapDifference.Length && count < 65535)
				{
					b = (byte) ((heightmapDifference[i] - minDiff) / diff * 255);
					if (b == startWith)
					{
						i++;
						count++;
					}
					else
					{
						break;
					}
				}
				writer.Write(startWith);
				writer.Write((ushort) count);
			}
			else
			{
				writer.Write(b);
				i++;
			}
		}
	}

	/// <summary>
	/// Replaces only the X and Z center and size; Y is kept and the dirty flag is not touched.
	/// </summary>
	public void SetBoundXZ(Bounds b)
	{
		// y bounds stay untouched
		bounds.center = new Vector3(b.center.x, bounds.center.y, b.center.z);
		bounds.size = new Vector3(b.size.x, bounds.size.y, b.size.z);
	}

	/// <summary>
	/// Counts samples whose world position falls outside the raw bounds field and logs the count if
	/// any are outside.
	/// </summary>
	private void Validate()
	{
		int errorCount = 0;
		for (int x = 0; x < resolutionX; x++)
		{
			for (int z = 0; z < resolutionZ; z++)
			{
				errorCount += bounds.Contains(GetWorldPosition3I(x, z)) ? 0 : 1;
			}
		}
		if (errorCount > 0)
		{
			Debug.LogError("There are points which are outside of bounds: " + errorCount + " / " + resolutionX * resolutionZ);
		}
	}

	/// <summary>
	/// Holds the heightmap and cell of the last hit from Raycast(origin, vector, ref); a null
	/// heightmap means no cell is cached.
	/// </summary>
	public class RaycastResultCache
	{
		public HeightmapData heightmap;
		public int triangleX;
		public int triangleZ;

        public RaycastResultCache() {
            heightmap = null;
        }
	}
}
