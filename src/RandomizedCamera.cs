using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Added to the map camera once an area is loaded. Every few seconds it picks a point of the area,
/// a heading, a pitch and a distance, and moves the camera there; the views go line by line to
/// cameraTrackFilePath (time, camera position, target), so a run that fails can be followed back.
/// </summary>
public class RandomizedCamera : MonoBehaviour
{
	/// <summary>
	/// The track file; none is written while empty.
	/// </summary>
	public string cameraTrackFilePath;

	public float moveTime = 4f;
	public float pauseTime = 1f;
	public float minDistance = 300f;
	public float maxDistance = 3000f;
	public float minPitch = 15f;
	public float maxPitch = 75f;

	StreamWriter trackWriter;

	IEnumerator Start()
	{
		// The path is set by the caller right after adding this component.
		yield return null;

		while (TerrainFacade.Instance == null || !TerrainFacade.Instance.IsHeightmapReady())
		{
			yield return null;
		}

		if (!string.IsNullOrEmpty(cameraTrackFilePath))
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(cameraTrackFilePath));
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			trackWriter = new StreamWriter(cameraTrackFilePath, false);
			trackWriter.WriteLine("time\tpositionX\tpositionY\tpositionZ\ttargetX\ttargetY\ttargetZ");
			trackWriter.Flush();
		}

		while (true)
		{
			MoveToRandomView();
			yield return new WaitForSeconds(moveTime + pauseTime);
		}
	}

	void MoveToRandomView()
	{
		Bounds bounds = TerrainFacade.Instance.GetTileBounds();
		float x = Random.Range(bounds.min.x, bounds.max.x);
		float z = Random.Range(bounds.min.z, bounds.max.z);
		Vector3 target = new Vector3(x, TerrainFacade.Instance.GetAltitude(x, z), z);

		Quaternion view = Quaternion.Euler(Random.Range(minPitch, maxPitch), Random.Range(0f, 360f), 0f);
		Vector3 position = target - view * Vector3.forward * Random.Range(minDistance, maxDistance);

		if (CameraController.instance != null)
		{
			CameraController.instance.LerpTo(position, target, moveTime, true);
		}
		else
		{
			transform.position = position;
			transform.LookAt(target);
		}

		WriteView(position, target);
	}

	void WriteView(Vector3 position, Vector3 target)
	{
		if (trackWriter == null)
		{
			return;
		}
		trackWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.00}\t{1:0.0}\t{2:0.0}\t{3:0.0}\t{4:0.0}\t{5:0.0}\t{6:0.0}",
			Time.time, position.x, position.y, position.z, target.x, target.y, target.z));
		// Flushed at once, so the file is whole even when the run ends abruptly.
		trackWriter.Flush();
	}

	void OnDestroy()
	{
		if (trackWriter != null)
		{
			trackWriter.Close();
			trackWriter = null;
		}
	}
}
