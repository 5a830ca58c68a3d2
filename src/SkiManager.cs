/*
 * Keeps the list of editions for the ski activity. Start loads the cached list from a binary file
 * and registers this component as FPManager's edition manager. GetEditionObjects refreshes the
 * list from the Parse class EditionNew and writes it back to the cache, and lookups read the
 * in-memory list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using AssemblyCSharp;
using System;

public class SkiManager : MonoBehaviour, FPIEditionManager 
{
	List<FPEdition> EditionsList;
	

	
	void Start () {

		LoadEditions();
		FPManager.Instance.IEdition = this;

	}

	#region FPIEditionManager implementation

	public string GetActivityName ()
	{
		return "Ski";
	}
	

	public IEnumerator GetEditionObjects() {
		var editionTask = ParseObject.GetQuery("EditionNew");
		var success = new CoroutineResult<bool>();
		var results = new List<ParseObject>();

		yield return StartCoroutine(ParseUtils.ExecuteQuery(this, editionTask, "SkiManager.GetEditionObjects", success, results));

		// When the query fails, the previously loaded list stays in place and nothing is saved.
		if (success.val) {
			EditionsList = new List<FPEdition>();

			foreach (ParseObject mpo in results)
			{
				EditionsList.Add(new FPEdition(mpo));
				
			}

			SaveEditions();
		}


		
	}

	/// <summary>
	/// Gets the Edition Object for the editions Id
	/// </summary>
	public FPEdition GetFPEdition(string editionId)
	{
		// Returns the first edition with a matching Id, or a new empty FPEdition rather than null
		// when none matches.
		var returnObject = new FPEdition();

		foreach (FPEdition ep in EditionsList)
		{
			
			if (ep.Id == editionId)
			{
				returnObject = ep;
				break;
			}
		}
		
		return returnObject;
	}

	/// <summary>
	/// returns true if we have data on any editions
	/// </summary>
	public bool HasEditions() {
		// Relies on Start having run, because LoadEditions replaces a missing cache with an empty
		// list.
		return (EditionsList.Count > 0);
	}
	#endregion


	private void SaveEditions() {


		if (EditionsList == null) {
			Debug.Log("NotSaving user purchases as its null, this is not a bad thing");
		} else {
			AssetManager.SaveAsBinary(EditionsList, AssetManager.Instance.GetFPEditionsPath());
		}

	}
	
	private void LoadEditions() {
		Debug.Log("Loading Editions");
		// A null result from the loader becomes an empty list, so lookups can iterate it before
		// any Parse refresh.
		EditionsList = AssetManager.LoadBinarySerializedAsset<List<FPEdition>>(AssetManager.Instance.GetFPEditionsPath(), LogLevel.Info);

		if (EditionsList == null) {
			EditionsList = new List<FPEdition>();
		}
	}
}
