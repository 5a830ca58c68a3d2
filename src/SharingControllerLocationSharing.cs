/*
 * Turns on location sharing for a user chosen by the pressed button.
 * EnableSharingAndReceivingLocationUpdates reads the user id from the button's Labeler and
 * rebuilds friendsIdsList as every id in the list built at Start except that one. It then
 * initialises pubnubExampleFM with the id and enables publishing. Until that runs, PublishLocation
 * does nothing. The static instance property finds the component in the scene on first use and
 * caches it.
 */
using UnityEngine;
using System.Collections.Generic;

using AssemblyCSharp;

public class SharingControllerLocationSharing : MonoBehaviour
{
    public PubnubExampleFM pubnubExampleFM;
    
    /// <summary>
    /// Gates PublishLocation. It is set only after InitPubnub has run.
    /// </summary>
    bool shareMyLocationEnabled=false;

    protected static SharingControllerLocationSharing _instance = null;

    public List<string> friendsIdsList = new List<string>();
    List<string> dummyAllUsersList = new List<string>();
    string myUserId = string.Empty;

    void Start()
    {
        //Dummy users
        dummyAllUsersList.Add("Alex");
        dummyAllUsersList.Add("Sam");
        dummyAllUsersList.Add("Kim");
        dummyAllUsersList.Add("Lee");
    }
    void InitPubnub(string myUserId)
    {
        pubnubExampleFM.InitPubnub(myUserId);
        
    }

    void PopulateFriendsList()
    {
        //dummy friends list for now
        friendsIdsList= new List<string>();
        for (int i = 0; i < dummyAllUsersList.Count; i++)
        {
            // Comparison uses exact string equality, so an id matching no entry leaves every entry
            // in the friends list.
            if (dummyAllUsersList[i] != myUserId)
            {
                friendsIdsList.Add(dummyAllUsersList[i]);
            }
        }
    }

    public void EnableSharingAndReceivingLocationUpdates()
    {
        // Must run from an NGUI button click, because UIButton.current identifies the button being
        // pressed.
        Labeler currentBtnLabeler =UIButton.current.gameObject.GetComponent<Labeler>();
        myUserId = currentBtnLabeler.labelValue;
        Debug.Log("EnableSharingAndReceivingLocationUpdates(),myUserId: "+myUserId);

        //Recreate friends list
        PopulateFriendsList();
        
        //init pubnub with me as a userid
        InitPubnub(myUserId);

        shareMyLocationEnabled = true;

        
    }

    public static SharingControllerLocationSharing instance
    {
        get
        {
            if (_instance == null)
            {
                // If no instance exists, the getter logs, returns null and searches again on the
                // next access.
                _instance = FindObjectOfType(typeof(SharingControllerLocationSharing)) as SharingControllerLocationSharing;

                if (_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of SharingControllerLocationSharing in the scene.");
                }
            }
            return _instance;
        }
    }

    public void PublishLocation(WorldLocation worldLocation)
    {
        if (shareMyLocationEnabled)
        {
            pubnubExampleFM.PublishLocation(worldLocation);
        }
    }
}
