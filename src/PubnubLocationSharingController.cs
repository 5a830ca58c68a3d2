/*
 * Controls location sharing through pubnubExampleFM. It starts the connection once per user,
 * manages friend subscriptions and throttles location publishing. Publishing can be paused, and an
 * Invoke-based timer checks at intervals whether friends are listening. A positive answer comes
 * back through OnDetectedFriendsAreListeningCallback, which unpauses publishing and reschedules
 * the check. isInitialized is set only by PrepPubnubForUser, and most subscription calls wait for
 * it.
 */
using System;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;


public class PubnubLocationSharingController : MonoBehaviour 
{

	/// <summary>
	/// Publishing runs at most once per 5 seconds. Listener checks run every 60 seconds while
	/// publishing and every 90 while paused.
	/// </summary>
	public readonly float broadcastingInterval = 5.0f;
	public readonly float checkIfAnyoneListeningWhileBroadcastingAndUnpausedInterval = 60.0f;
	public readonly float checkIfAnyoneListeningWhileBroadcastingAndPausedInterval = 90.0f;

	/// <summary>
	/// Starts at -10 so the first publish passes the throttle right after startup: -10 + 5 is
	/// already below any realtime value.
	/// </summary>
	private float timeLocationWasSharedLast = -10f;
	private bool publishingLocationPaused = false;

	public PubnubExampleFM pubnubExampleFM;

	bool isInitialized = false;
	
	public void SetPublishingPaused(bool shouldBePaused)
	{
		publishingLocationPaused = shouldBePaused;
	}

	public void TriggerCheckIfShouldPauseBroadcastWhenTheTimeComes()
	{
		// Cancelling first leaves only one pending check, and nothing is scheduled while
		// broadcasting is off.
		CancelInvoke("CheckIfShouldPauseBroadcast");
		if(UserSettings.LocationBroadcastingEnabled)
		{
			float delay 
				= publishingLocationPaused
					? checkIfAnyoneListeningWhileBroadcastingAndPausedInterval 
					: checkIfAnyoneListeningWhileBroadcastingAndUnpausedInterval;
			Invoke("CheckIfShouldPauseBroadcast", delay);
		}
	}
	
	void CheckIfShouldPauseBroadcast()
	{
		FPUser currentUser = FPUserManager.Instance.CurrentUser;
		string myUserId = currentUser.Id;

        // Schedules the next check, after the paused or the publishing interval as publishing
        // is now, before asking whether a friend is present; the answer pauses or resumes it.
        TriggerCheckIfShouldPauseBroadcastWhenTheTimeComes();

        pubnubExampleFM.CheckIfFriendHereNow(myUserId);
    }

	public void OnDetectedFriendsAreListeningCallback()
	{
        publishingLocationPaused = false;
        TriggerCheckIfShouldPauseBroadcastWhenTheTimeComes();
	}

	public void CancelCheckingIfAnyoneListening()
	{
		CancelInvoke("CheckIfShouldPauseBroadcast");
	}

	public void OnExitMap()
	{
		CancelCheckingIfAnyoneListening();
	}

	void OnApplicationQuit()
	{
		CancelCheckingIfAnyoneListening();
	}

	void OnDisable()
	{
		CancelCheckingIfAnyoneListening();
	}
		
	public bool GetIsInitialized()
	{
		return isInitialized;
	}

	protected static PubnubLocationSharingController _instance;
	private string lastInitializedWithUserId = string.Empty;

	public void PrepPubnubForUser()
	{
		// Preparation stops when both sharing directions are off, when People is null or has at
		// most one entry, or when there is no current user.
		if(UserSettings.LocationBroadcastingEnabled== false && UserSettings.LocationReceivingEnabled == false)
		{
			Debug.Log ("!!user does not want to broadcast and does not want to receive either, no use to start pubnub then");
			return;
		}
		
		if(PeopleManager.instance.People == null || PeopleManager.instance.People.Count  <= 1 )
		{
			Debug.Log ("!!we have no friends, don't run pubnub");
			return;
		}

		FPUser currentUser = FPUserManager.Instance.CurrentUser;
		if(currentUser == null){
			Debug.Log ("!! no user, cant start pubnub for him");
			return;
		}

		string myUserId = currentUser.Id;

		// Repeated calls for the same non-empty user id return here, so InitPubnub runs once per
		// user.
		if(lastInitializedWithUserId == myUserId && lastInitializedWithUserId != string.Empty ){
			return;
		}

		Debug.Log("InitPubnub(),myParseUserId: "  + myUserId + ",username:" +currentUser.DisplayName);
		pubnubExampleFM.InitPubnub(myUserId);
		lastInitializedWithUserId = myUserId;
		isInitialized = true;
	}

	public static PubnubLocationSharingController instance
	{
		get{
			if( _instance == null){
				_instance = (PubnubLocationSharingController)GameObject.FindObjectOfType(typeof(PubnubLocationSharingController));
				if(_instance == null){
					Debug.Log ("Warning: there should always be an instance of PubnubLocationSharingController in the scene.");
				}
			}
			return _instance;
		}
	}

	public void SubscribeToAllFriends()
	{
		if(isInitialized){
			pubnubExampleFM.SubscribeToAllFriends();
		}
		else{
			// When not yet initialized, preparation is tried first, and the subscribe call follows
			// either way.
			PrepPubnubForUser();
			pubnubExampleFM.SubscribeToAllFriends();
		}
	}

	public void UnsubscribeReveivingFromAllFriends()
	{
		if(isInitialized){
			pubnubExampleFM.UnsubscribeReveivingFromAllFriends();
		}
	}

	public void SubscribeToFriendsWeEnabledReceivingFor()
	{
		Debug.Log ("PubnubLocationSharingController.SubscribeToFriendsWeEnabledReceivingFor(),isInitialized:"+isInitialized +",UserSettings.LocationReceivingEnabled:"+UserSettings.LocationReceivingEnabled);
		if(!isInitialized){
			return;
		}
		
		if(UserSettings.LocationReceivingEnabled)
		{
			PrepPubnubForUser();
			Person pers = null;
			// Only people flagged for receiving are subscribed. PrepPubnubForUser above returns
			// early when already set up for this user.
			foreach(KeyValuePair<string, Person> entry in PeopleManager.instance.People)
			{
				if(entry.Value.userEnabledReceivingFromThisPerson){
					pers = entry.Value;
					if(pers != null)
					{
						Debug.Log ("!!!! Subscribing to :" + pers.fpUser.DisplayName); 
						pubnubExampleFM.SubscribeToFriend(pers.fpUser, true);
					}
				}
			}
		}
	}

	public void SubscribeToFriend(FPUser fpUser, bool subscribe)
	{
		Debug.Log ("SubscribeToFriend(),fpUser:" + fpUser.DisplayName + ",subscribe:" + subscribe + ",isInitialized:"+isInitialized);

		if(subscribe)
		{
			// Subscribing first turns receiving on in settings and in the menu toggle.
			// Unsubscribing is skipped before initialization.
			if(UserSettings.LocationReceivingEnabled == false){
				UserSettings.LocationReceivingEnabled = true;
				MenuControllerLocationSharingMenu.instance.toggleLocationReceiving.value =true;
			}
		}
		else if(isInitialized == false){
			return;
		}
		pubnubExampleFM.SubscribeToFriend(fpUser, subscribe);
	}

	public void OnApplicationEntersForeground()
	{
		if(UserSettings.LocationReceivingEnabled)
		{
			SubscribeToFriendsWeEnabledReceivingFor();
		}
	}

	public void OnApplicationEntersBackground()
	{
		UnsubscribeReveivingFromAllFriends();
	}

	public bool IsPublishingRightNow()
	{
		bool publishingRightNow = false;
		// All three must hold: not paused, initialized and broadcasting enabled.
		if(!publishingLocationPaused && isInitialized && UserSettings.LocationBroadcastingEnabled)
		{
			publishingRightNow = true;
		}
		return publishingRightNow;
	}

	public void PublishLocation(WorldLocation worldLocation)
	{
		if(publishingLocationPaused){
			return;
		}

		if(UserSettings.LocationBroadcastingEnabled)
		{
			if(isInitialized)
			{
				// The realtime clock ignores time scale. For example, a last share at 12.0 lets
				// the next one through only after 17.0.
				if(timeLocationWasSharedLast + broadcastingInterval < Time.realtimeSinceStartup){
					timeLocationWasSharedLast = Time.realtimeSinceStartup;
					pubnubExampleFM.PublishLocation(worldLocation);
					
				}
			}
		}
	}	

}
