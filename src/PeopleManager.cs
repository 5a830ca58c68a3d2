/*
 * Keeps every Person in the scene in one dictionary keyed by parse user id. Start loads the
 * prefabs and folders, then waits one second before creating the user's own person (only when
 * CreateGPSMarker is set) and one person per friend in the friends list. The user's marker is
 * built as soon as it is created. A friend's marker and label are built only when that friend's
 * first shared location arrives through OnSharedLocationComingIn. Update feeds the selected
 * person's location to a single position label. The IObjectManager members pick, highlight and
 * report on people for map selection.
 */
#define DALVOLIX_DEV
using UnityEngine;
using System.Collections.Generic;
using Serialization;
using SimpleSQL;
using AssemblyCSharp;

public class PeopleManager : MonoBehaviour, IObjectManager
{
    /// <summary>
    /// Keys are the parse user id passed to CreatePerson. Dictionary.Add throws on a duplicate key,
    /// so every caller that creates people checks ContainsKey first or, for the user, is guarded by
    /// alreadyCreatedMyMarker.
    /// </summary>
    public Dictionary<string, Person> People;//All the people objects. This contains the 'me' person and all external people. This is the total list of people in the scene.
    /// <summary>
    /// Stays null until CreatePersonObjectForUser runs with CreateGPSMarker set. Update and
    /// GetSelectedPersonLocation dereference it.
    /// </summary>
    public Person SelectedPerson;//The "me" object
    
    [HideInInspector]
    public Person userPersonObject;//The person object that represents OUR user.
    
	GameObject goPeopleFolder;
    GameObject goPersonLabelsFolder;

    GameObject personMarkerPrefab;
    GameObject personLabelPrefab;//This is the prefab for a person's desired label. A person has an instance of this prefab by default to use in the app.

    /// <summary>
    /// Each group is passed to Person.SetMaterials in the order normal, selected, faded normal,
    /// faded selected. The "me" person reuses its normal and selected materials in the two faded
    /// slots.
    /// </summary>
    public Material materialPersonMeNormal, materialPersonMeSelected, materialPersonOtherNormal, materialPersonOtherSelected, materialPersonOtherFadedNormal, materialPersonOtherFadedSelected;
    //summer
    public Material matSummerPersonMeNormal, matSummerPersonMeSelected, matSummerPersonOtherNormal, matSummerPersonOtherSelected, matSummerPersonOtherFadedNormal, matSummerPersonOtherFadedSelected;

    PositionLabelUpdater labelUpdater;//This is the one label updater used in our app to display our user's location
    /// <summary>
    /// Once true, Update stops looking up the user in People to create the labeller.
    /// </summary>
    bool positionLabellerCreated = false;

    const string personLocationLabelGameObjectName = "TextLabelAltGPS";//This is the gameobject we use in the editor to display one label with our user's geo position

    const string peopleFolderName = "People";
    const string personLabelsFolderName = "Person Labels";
    public bool CreateGPSMarker = false;

    /// <summary>
    /// Both this and myParseUserId are set only in CreatePersonObjectForUser. GetMyLocation and
    /// Update use myParseUserId as the People key for the user.
    /// </summary>
    string myDisplayName = string.Empty;//We store the name of our user within the app for reference
    string myParseUserId = string.Empty;//We store our user's parse user id

    #region object selection stuff

    public bool Highlighting = true;
    public bool PopUpsEnabled = true;

    /// <summary>
    /// Gates CreateReusablePopUp. This class never changes it.
    /// </summary>
    bool popUpInfoEnabled = true;

    //Prefab resource paths
    const string popUpPrefabResourcePath = "Prefabs/UI/PopUps/Person Position PopUp";

    GameObject popupInstance;
    List<MapSymbolControllerPersonMarker> markerControllers = new List<MapSymbolControllerPersonMarker>();

    bool symbolsEnabled;
    bool highlightingEnabled;
    public bool HighlightingEnabled { get { return highlightingEnabled; } }

    public bool PopUpInfoEnabled { get { return popUpInfoEnabled; } }

    PersonPositionPopUp popUp;

    /// <summary>
    /// The pop-up is fetched from FMMapUIController on first access and then reused. If fetching
    /// leaves it null, each later get tries again.
    /// </summary>
    public IPopUp PopUp
    {
      get
      {
        if (popUp == null) CreateReusablePopUp();
        return popUp;
      }
    }

    #endregion

    /// <summary>
    /// Updates the location of each known person for whom a shared location came in, creating the marker and label where needed.
    /// </summary>
    public void OnSharedLocationComingIn(List<MessageLocation> messageLocationsList)
    {
        for (int i = 0; i < messageLocationsList.Count; i++) {
            MessageLocation messageLocation = messageLocationsList [i];
            Debug.Log ("OnSharedLocationComingIn(),messageLocation.parseUserId:" + messageLocation.parseUserId);

            // People is keyed by the same id, but the lookup scans the values and compares
            // parseUserId. The cost is linear in People for each message.
            Person person = null;

            //get the person that the location update is for
            foreach( var item in People )
            {
                if (item.Value.parseUserId == messageLocation.parseUserId) {
                    person = item.Value;
                    break;
                }
            }

            if (person == null) {
                //can happen if we receive a location for a user we don't know about, which for now can happen
                Debug.Log ("OnSharedLocationComingIn(), location came in for not existing user");
            } else {

                // Friends get their marker here, on their first location. This happens before the
                // filter below, so a filtered-out person still gets a marker.
                if( person.personMarker == null )
                    CreatePersonMarkerForPerson (person);

                Debug.Log ("OnSharedLocationComingIn(),messageLocation.latitude:" + messageLocation.latitude + ",messageLocation.longitude:" + messageLocation.longitude);

                // Skips the user's own person, any person with id "-1", and any person whose id
                // equals this client's PubNub uuid. Only the remaining people have their status,
                // position and label updated.
                if (!person.isMe && person.parseUserId != "-1" && person.parseUserId != PubnubExampleFM.instance.uuid) {

                    person.broadcastingDisplayStatus = "broadcasting";
                    person.latestBroadcastDate = System.DateTime.Now;

                    // CreatePerson linked this provider to the person through SetLocationObject.
                    // Assigning Location here is what moves the friend.
                    person.locationProvider.Location = new WorldLocation (messageLocation.latitude, messageLocation.longitude);
                
                    MenuControllerLocationSharingMenu.instance.UpdateFriendStatusLabelOnLocationStatusUpdate (person);



                    if (!person.isMe)
                        person.OnSharedLocationCameIn ();
                
                    // The label is built once per person, on the first location that passes the
                    // filter, and is parented under the "Person Labels" folder.
                    if (person.myPersonLabel == null) {
                        GameObject newLabelGameObject = (GameObject)(Instantiate (personLabelPrefab, Vector3.zero, Quaternion.identity));
                        Radical.SetParent (newLabelGameObject, goPersonLabelsFolder);
                        newLabelGameObject.name = "PersonLabel_" + person.fpUser.DisplayName;

                        person.SetMyPersonLabel (newLabelGameObject);
                    }
                }
            }
        }
    }
    void Start()
    {
		// If the app does not use this manager, the component removes itself. The return stops the
		// rest of Start from running.
		if (!CurrentApplicationInfo.GetGO ().usesPeopleManager) {
			DestroyImmediate (this);
			return;
		}

      // People exists only from here on. Any member that reads it before Start has run hits a null
      // dictionary.
      People = new Dictionary<string, Person>();
      goPeopleFolder = GameObject.Find(PeopleManager.peopleFolderName);
		goPersonLabelsFolder = GameObject.Find (PeopleManager.personLabelsFolderName);

        personMarkerPrefab = Resources.Load("Prefabs/PersonMarker") as GameObject;
        personLabelPrefab = Resources.Load("Prefabs/UI/PersonLabel") as GameObject;
        
        highlightingEnabled = Highlighting;

        // Creation is deferred one second and called by method name. Renaming
        // CreatePersonObjectsForUserAndFriends would stop it running without any compile error.
        Invoke("CreatePersonObjectsForUserAndFriends", 1.0f);
    }

    void CreatePersonObjectsForUserAndFriends()
    {
        // The user is created before any friend, and friends are added only for a signed-in user.
        CreatePersonObjectForUser();
        // Friends come from the signed-in user's Parse friends list.
        if (FPUserManager.Instance.IsLoggedIn())
            CreatePersonObjectsForParseFriends();
    }

	bool alreadyCreatedMyMarker = false;

    public void CreatePersonObjectForUser()
    {
        // The flag is set even when CreateGPSMarker is false. Later calls then never create the
        // user, even if CreateGPSMarker changes.
        if (alreadyCreatedMyMarker) return;
		
        if (CreateGPSMarker)
        {
            ILocationProvider locationProvider = Terrascope.Instance.GpsDevice;
            myParseUserId = FPUserManager.Instance.CurrentUser.Id;
            myDisplayName = FPUserManager.Instance.GetUserDisplayName();
            // isMe is true, so the marker is created at once. The device's GPS provider drives
            // this person's location.
            userPersonObject = CreatePerson(locationProvider, myDisplayName, true, true, FPUserManager.Instance.CurrentUser, myParseUserId);
            SelectedPerson = userPersonObject;
            
            // If the scene label object is missing, positionLabellerCreated stays false and Update
            // tries again each frame.
            CreateLabeller(userPersonObject);//Creates a GeoPositionLabel to display lat long
        }
        alreadyCreatedMyMarker = true;
    }

    void CreatePersonObjectsForParseFriends()
    {
        Debug.Log("CreatePersonObjectsForParseFriends()");
        // Friends are built from whatever list FPManager holds right now, and again when the fetch
        // reports success. The ContainsKey check in CreateImaginaryFriend keeps the second pass
        // from duplicating people.
        FPManager.Instance.GetFriends(OnGetFriendsCallback);
        GetFriendsList();
    }

    void OnGetFriendsCallback(bool isSuccessful, string message)
    {
        if (isSuccessful)
            GetFriendsList();
    }

    void GetFriendsList()
    {
        List<FPUser> list = FPManager.Instance.GetFriendsList();
        for (int i = 0; i < list.Count; i++)
        {
            FPUser friend = list[i];
            Debug.Log("friend.Id:" + friend.Id + ",friend.DisplayName:" + friend.DisplayName + ",friend.Email:" + friend.Email);
            // Friends start with a null location. It is first set when their shared location
            // arrives.
            CreateImaginaryFriend(friend.DisplayName, null, true, friend, friend.Id);
        }
    }

    void Update()
    {
        // This indexes People by myParseUserId. If CreateGPSMarker was false, that key is never
        // added and no labeller is created.
        if (alreadyCreatedMyMarker)
        {
            if (!positionLabellerCreated && People.ContainsKey(myParseUserId))
            {
                CreateLabeller(People[myParseUserId]);
            }

            // labelUpdater is set only through CreateLabeller. SelectedPerson must be non-null
            // whenever it is set.
            if (labelUpdater != null)
				labelUpdater.SetLocation(SelectedPerson.Location);
        }
    }

    protected static PeopleManager _instance;
    /// <summary>
    /// The instance is found lazily with FindObjectOfType and cached. If none exists, the getter
    /// logs a warning and returns null.
    /// </summary>
    public static PeopleManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(PeopleManager)) as PeopleManager;

                if (_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of PeopleManager in the scene.");
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// The friend is hidden, not removed, so it stays in People. ShowFriend also creates the person
    /// if it was unknown.
    /// </summary>
    public void RemoveFriend(FPUser fpUser)
    {
        ShowFriend (fpUser, false);
    }

    private void CreateImaginaryFriend(string name, WorldLocation location, bool enabled, FPUser paramFPUser, string paramParseUserId)
    {
        if (People.ContainsKey(paramParseUserId)) return;//We already know about this friend. For now, we get a whole list that contains users we know if and some new ones. So don't create the obj or it will duplicate

        // Every friend adds its own ExternalDevice to this manager's GameObject, so that object
        // carries one device component per friend.
        ExternalDevice externalDevice = gameObject.AddComponent<ExternalDevice>();
        externalDevice.Location = location;

        Person person = CreatePerson(externalDevice, name, false, enabled, paramFPUser, paramParseUserId);
    }

    public static GameObject CreatePersonMarker(GameObject prefab, GameObject parent, string name)
    {
        GameObject go = (GameObject)(Instantiate(prefab, Vector3.zero, Quaternion.identity));
        Radical.SetParent(go, parent);
        // Marker objects are named "Person_" plus the given name. For the user, the name already
        // ends in " (Me)".
        go.name = "Person_" + name;
        return go;
    }

    private void CreatePersonMarkerForPerson(Person person) {
      string name = person.fpUser.DisplayName + (person.isMe ? " (Me)" : string.Empty);
      GameObject personMarkerGameObject = CreatePersonMarker(personMarkerPrefab, goPeopleFolder, name);
      MapSymbolControllerPersonMarker personMarkerController = personMarkerGameObject.GetComponent<MapSymbolControllerPersonMarker>();
      PersonMarkerControllerSelectableSymbol personMarkerInteraction = personMarkerGameObject.GetComponentInChildren<PersonMarkerControllerSelectableSymbol>();

      person.SetMyPersonMarker(personMarkerGameObject);

      // The summer material set replaces the default set when CurrentApplicationInfo.IsSummer is
      // true.
      if (CurrentApplicationInfo.IsSummer) {
        if (person.isMe) {
          person.SetMaterials(matSummerPersonMeNormal, matSummerPersonMeSelected, matSummerPersonMeNormal, matSummerPersonMeSelected);
        } else {
          person.SetMaterials(matSummerPersonOtherNormal, matSummerPersonOtherSelected, matSummerPersonOtherFadedNormal, matSummerPersonOtherFadedSelected);
        }
      } else if (person.isMe) {
				person.SetMaterials(materialPersonMeNormal, materialPersonMeSelected, materialPersonMeNormal, materialPersonMeSelected);
			} else {
				person.SetMaterials(materialPersonOtherNormal, materialPersonOtherSelected, materialPersonOtherFadedNormal, materialPersonOtherFadedSelected);
			}

      // The selectable child may be absent. If it exists, it is pointed back at the person so that
      // a tap on the symbol can reach it.
      if (personMarkerInteraction) {
        personMarkerInteraction.mySymbolManagedObject = person;
      }

      markerControllers.Add(personMarkerController);
    }
    public Person CreatePerson(ILocationProvider locationProvider, string name, bool isMe, bool enabled, FPUser fpUser, string paramParseUserId)
    {
        
        Person person = new Person(name, isMe, fpUser, paramParseUserId);

        // Only the user's marker is built here. Others wait for their first shared location.
        if (isMe) CreatePersonMarkerForPerson(person);

        person.Enabled = enabled;
        person.Activate(enabled);

        // The person and its provider reference each other. Later writes to the provider's
        // Location move this person.
        locationProvider.SetLocationObject(person);
        person.locationProvider = locationProvider;
        
        People.Add(paramParseUserId, person);

        // Each friend added, one at a time, triggers a fresh PubNub preparation.
        if (!isMe)
            OnFriendAdded();

        return person;
    }

    void OnFriendAdded()
    {
        Debug.Log("OnFriendAdded()");
        PubnubLocationSharingController.instance.PrepPubnubForUser();
    }

    public WorldLocation GetSelectedPersonLocation()
    {
        // Throws a NullReferenceException if no user person was created.
        return SelectedPerson.Location;
    }

    public WorldLocation GetMyLocation()
    {
        // Returns null when the user is not in People.
        WorldLocation worldLocation = null;
        if (People.ContainsKey(myParseUserId))
        {
            worldLocation = People[myParseUserId].Location;
        }
        return worldLocation;
    }

    public void ShowFriend(FPUser fpUser, bool shouldShow)
    {
        if (!People.ContainsKey(fpUser.Id))
        {
            ExternalDevice externalDevice = gameObject.AddComponent<ExternalDevice>();
            // New people are spread along one latitude, each one 0.0049 degrees of longitude
            // further west per person already known. With 3 people, the longitude is 6.942583 - 3
            // × 0.0049 = 6.927883.
            externalDevice.Location = new WorldLocation(45.95733f, 6.942583f - (People.Count) * 0.0049f);
            // Here, enabled is the MonoBehaviour's enabled flag, not shouldShow. The two lines
            // below then set visibility from shouldShow.
            CreatePerson(externalDevice, fpUser.DisplayName, false, enabled, fpUser, fpUser.Id);
        }
        People[fpUser.Id].Enabled = shouldShow;
        People[fpUser.Id].Activate(shouldShow);
    }

    /// <summary>
    /// Adds only friends missing from People. People who are no longer friends are kept, and the
    /// visibility of existing people is left unchanged.
    /// </summary>
    public void BringPeopleListInSyncWithParseFriendsList(List<FPUser> friends)
    {
        FPUser user = null;
        for (int i = 0; i < friends.Count; i++)
        {
            user = friends[i];
            if (!People.ContainsKey(user.Id))
            {
                ExternalDevice externalDevice = gameObject.AddComponent<ExternalDevice>();
                externalDevice.Location = new WorldLocation(45.95733f, 6.942583f - (People.Count) * 0.0049f);
                CreatePerson(externalDevice, user.DisplayName, false, enabled, user, user.Id);
            }
        }
    }

    private void ToggleShowFriend(FPUser paramFPUser)
    {
        // This local shadows the component's enabled flag. A new friend starts visible, while a
        // known friend flips to the opposite of its current state.
        bool enabled = true;
        if (!People.ContainsKey(paramFPUser.Id))
        {
            ExternalDevice externalDevice = gameObject.AddComponent<ExternalDevice>();
            externalDevice.Location = new WorldLocation(45.95681f, 6.939728f);
            CreatePerson(externalDevice, "friend", false, enabled, paramFPUser, paramFPUser.Id);
        }
        else
        {
            enabled = !People[paramFPUser.Id].Enabled;
        }
        People[paramFPUser.Id].Enabled = enabled;
        People[paramFPUser.Id].Activate(enabled);
    }

    public string GetAllFriends()
    {
        List<Person> personList = new List<Person>();
        foreach (KeyValuePair<string, Person> friendPair in People)
        {
            personList.Add(friendPair.Value);
        }
        // Serializes every person, including the user, to JSON with UnitySerializer.
        return Serialization.UnitySerializer.JSONSerialize(personList);
    }
    
    private void CreateLabeller(Person me)
    {
        GameObject go = GameObject.Find(personLocationLabelGameObjectName);
        // The Person argument is only checked for null. Success just means the scene label object
        // was found with a PositionLabelUpdater.
        if (go != null && me != null)
        {
            labelUpdater = go.GetComponent<PositionLabelUpdater>();
            positionLabellerCreated = true;
        }
    }

    void CreateReusablePopUp()
    {
      if (popUpInfoEnabled) {
        popUp = FMMapUIController.instance.mapSummary_PersonMarker;
      }
    }

    #region IObjectManager implementation
    
    /// <summary>
    /// Returns the nearest person strictly closer than thresholdDistance. With a threshold of 10
    /// and distances of 7 and then 4, 7 wins first and is then replaced by 4. A person exactly at
    /// the threshold is never chosen, and among equal distances the first in enumeration order is
    /// kept.
    /// </summary>
    public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
    {
        selectedObject = null;
		bool isSomethingInRange = false;

        // The best distance starts at thresholdDistance. A person only wins when its distance is
        // below that value and below every earlier one.
        float minDistance = thresholdDistance;

        foreach (KeyValuePair<string, Person> pair in People)
        {
            float distance = 0;
            bool isPersonInRange = pair.Value.IsWithinDistance(target, thresholdDistance, out distance);

            if (isPersonInRange && distance < minDistance)
            {
                isSomethingInRange = true;
                selectedObject = pair.Value;
                minDistance = distance;
            }
        }

        return isSomethingInRange;
    }

    public void EnableHighlighting(bool on) {
      Debug.Log("EnableHighlighting");
      // Both fields change together, so the public Highlighting flag and HighlightingEnabled stay
      // in step.
      Highlighting = on;
      highlightingEnabled = on;
    }

    public void HighlightObject(string name, bool on)
    {
      // The name must be the People key, a parse user id, not the display name. Unknown names are
      // ignored.
      if (People.ContainsKey(name))
      {
        People[name].Highlight(on);
      }
    }
    
    public string GetFolder(ISelectableObject iSelectableObject)
    {
        // Always returns an empty string, whatever object is passed.
        return string.Empty;
    }

    #endregion
}
