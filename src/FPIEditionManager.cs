using System.Collections;

/// <summary>
/// Gives the editions of the current activity to FPManager and FPUpdateManager.
/// </summary>
public interface FPIEditionManager
{
	string GetActivityName();

	/// <summary>
	/// Coroutine that fetches the editions from the backend.
	/// </summary>
	IEnumerator GetEditionObjects();

	/// <summary>
	/// The edition with the given id; never null.
	/// </summary>
	FPEdition GetFPEdition(string editionId);

	bool HasEditions();
}
