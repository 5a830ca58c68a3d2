/*
 * On start, creates the user's own map marker under a scene object named "People", or under this
 * object if none is found. It also builds an enabled, active person for that marker and registers
 * it with the GPS device as its location object.
 */
using UnityEngine;
using AssemblyCSharp;

public class TordelorUserController : MonoBehaviour 
{
	#region Inspector variables
	public GameObject personMarkerPrefab;
	#endregion

	#region Variables
	Person person;
	#endregion

	#region MonoBehaviour
	public void Start()
	{
		GameObject peopleRoot = GameObject.Find("People");
		
		GameObject myMarker = PeopleManager.CreatePersonMarker(personMarkerPrefab, peopleRoot ? peopleRoot : gameObject, "Me");

		person = new Person(string.Empty, true, null, string.Empty);
		person.SetMyPersonMarker(myMarker);
		person.Enabled = true;
		person.Activate(true);

		Terrascope.Instance.GpsDevice.SetLocationObject(person);
	}
	#endregion
}
