/*
 * On wake, keeps only the child objects whose name has, among its '|'-separated parts, the current
 * application type, or for ski that type followed by the current season. The other children are
 * destroyed or deactivated, and an error is logged if no child matched.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using AssemblyCSharp;

public class SelectGameObject : InactiveAwakeMonoBehaviour {

	
	public bool destroyObjects = true;
	
	//Use this for initialization
	protected override void InactiveAwake () {
		
		//string
		string stringType = CurrentApplicationInfo.GetApplicationType().ToString();
		// Stays null for non-ski apps, and no name part can equal null.
		string additionalType = null;
		
		//Add season to ski
		if(CurrentApplicationInfo.GetApplicationType() == ApplicationType.Ski)
			additionalType = stringType + CurrentApplicationInfo.DynamicInfo.CurrentSeason;
		
		//List
		List<GameObject> deleteMe = new List<GameObject>();
		
		//Found
		bool	 found = false;
		
		//Build Type map.
		foreach(Transform t in transform)
		{
			//Found type?
			bool	foundType = false;
			
			//Split
			string[] colonSplit = t.name.Split(new char[]{'|'});
			
			foreach(string s in colonSplit)
			if(s == stringType || s == additionalType)
			{
				foundType = true;
				break;
			}
			
			//Activate
			if(foundType)
			{
				t.gameObject.SetActive(true);
			}
			//Destroy later?
			else if(destroyObjects)
			{
				// Collected and destroyed after the loop so children are not removed while the
				// transform is being enumerated.
				deleteMe.Add(t.gameObject);
			}
			else
				t.gameObject.SetActive(false);
			
			//Found
			found = found || foundType;
		}
		
		//Destroy
		foreach(GameObject go in deleteMe)
		{
			DestroyImmediate(go);
		}
		
		//Error?
		if(!found)
		{
			Debug.LogError("Transform for app '" + stringType + "'" + ((additionalType == null) ? string.Empty : " or '" + additionalType + "'") + " was not found", this);
		}
	}
}
