using UnityEngine;

public class HideIfBehindTerrain : MonoBehaviour
{
	/// <summary>
	/// Told when the marker is hidden or shown; without one the marker's renderers are switched.
	/// </summary>
	public interface VisibilityListener
	{
		void SetVisible(bool visible);
	}

	public VisibilityListener listener;
	/// <summary>
	/// The person's label, hidden and shown with the marker.
	/// </summary>
	public GameObject myPersonLabel;
	/// <summary>
	/// Seconds between two tests.
	/// </summary>
	public float updateInterval = 0.25f;

	/// <summary>
	/// The test starts this share of the way from the marker to the camera (at least
	/// kMinStartOffset), so the ground under the marker does not hide it.
	/// </summary>
	const float kStartOffsetFraction = 0.01f;
	const float kMinStartOffset = 2f;

	HeightmapData.RaycastResultCache raycastResultCache = new HeightmapData.RaycastResultCache();
	bool visible = true;
	float nextUpdateTime;

	public bool Visible
	{
		get { return visible; }
	}

	void Update()
	{
		if (Time.time < nextUpdateTime)
			return;
		nextUpdateTime = Time.time + updateInterval;
		UpdateVisibility();
	}

	/// <summary>
	/// Tests at once instead of waiting for the next interval.
	/// </summary>
	public void ForceUpdate()
	{
		nextUpdateTime = Time.time + updateInterval;
		UpdateVisibility();
	}

	void UpdateVisibility()
	{
		Camera cam = Camera.main;
		if (cam == null)
			return;

		bool behind = IsBehindTerrain(TerrainFacade.Instance, cam.transform.position, transform.position, raycastResultCache);
		if (behind == visible)
			SetVisible(!behind);
	}

	void SetVisible(bool visible_)
	{
		visible = visible_;

		if (listener != null)
		{
			listener.SetVisible(visible);
		}
		else
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.enabled = visible;
		}

		if (myPersonLabel != null)
			myPersonLabel.SetActive(visible);
	}

	/// <summary>
	/// True when the terrain lies on the segment between the point `to` and the eye at `from`.
	/// The surrounding terrain is tested first, through the caller's cache (the cell hit last time
	/// is tried first, so a marker that stays hidden is cheap); its hits count only outside the
	/// inner terrain, which the detailed tiles answer. False while the terrain is not loaded.
	/// </summary>
	public static bool IsBehindTerrain(TerrainFacade facade, Vector3 from, Vector3 to, HeightmapData.RaycastResultCache cache)
	{
		if (facade == null || !facade.IsHeightmapReady())
			return false;

		Vector3 toEye = from - to;
		float distance = toEye.magnitude;
		float startOffset = Mathf.Max(kMinStartOffset, distance * kStartOffsetFraction);
		if (distance <= startOffset)
			return false;

		Vector3 direction = toEye / distance;
		Vector3 start = to + direction * startOffset;

		if (cache != null && facade.RaycastSurroundingTerrain(start, from - start, ref cache))
		{
			Vector3 hit = cache.heightmap.GetWorldPosition3I(cache.triangleX, cache.triangleZ);
			if (!facade.IsInInnerTerrain(hit.x, hit.z))
				return true;
		}

		Vector3 position;
		if (facade.Raycast(new Ray(start, direction), out position))
			return (position - start).sqrMagnitude < (from - start).sqrMagnitude;

		return false;
	}
}
