using System;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using PubNubMessaging.Core;

/// <summary>
/// Wraps one Pubnub client for the signed-in user. My locations go out on my own channel (my user
/// id); receiving from a friend is a subscription to theirs, and what comes in is handed to
/// PeopleManager. Whether anyone listens is asked with here-now on my channel.
/// </summary>
public class PubnubExampleFM : MonoBehaviour
{
	public string publishKey = "demo";
	public string subscribeKey = "demo";

	/// <summary>
	/// My user id: the channel I publish on and my PubNub uuid. Empty until InitPubnub.
	/// </summary>
	[HideInInspector]
	public string uuid = string.Empty;

	Pubnub pubnub;

	/// <summary>
	/// The friends' channels subscribed to now.
	/// </summary>
	HashSet<string> subscribedChannels = new HashSet<string>();

	protected static PubnubExampleFM _instance;

	public static PubnubExampleFM instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (PubnubExampleFM)GameObject.FindObjectOfType(typeof(PubnubExampleFM));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of PubnubExampleFM in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Starts a client for this user; a client of an earlier user is ended first, with its
	/// subscriptions.
	/// </summary>
	public void InitPubnub(string myUserId)
	{
		if (pubnub != null)
		{
			pubnub.EndPendingRequests();
			subscribedChannels.Clear();
		}

		uuid = myUserId;
		pubnub = new Pubnub(publishKey, subscribeKey);
		pubnub.SessionUUID = myUserId;
		Debug.Log("PubnubExampleFM.InitPubnub(),uuid:" + uuid);
	}

	/// <summary>
	/// Asks who is subscribed to my channel. Anyone besides me means a friend listens, and
	/// publishing goes on; nobody means publishing pauses until the next check.
	/// </summary>
	public void CheckIfFriendHereNow(string myUserId)
	{
		if (pubnub == null || string.IsNullOrEmpty(myUserId))
		{
			return;
		}
		pubnub.HereNow<object>(myUserId, OnHereNow, OnError);
	}

	void OnHereNow(object result)
	{
		bool someoneListening = false;
		List<object> reply = result as List<object>;
		Dictionary<string, object> info = (reply != null && reply.Count > 0) ? reply[0] as Dictionary<string, object> : null;
		object uuidsValue;
		if (info != null && info.TryGetValue("uuids", out uuidsValue) && uuidsValue is List<object>)
		{
			foreach (object listener in (List<object>)uuidsValue)
			{
				if (listener != null && listener.ToString() != uuid)
				{
					someoneListening = true;
					break;
				}
			}
		}

		Debug.Log("PubnubExampleFM.OnHereNow(),someoneListening:" + someoneListening);
		if (PubnubLocationSharingController.instance == null)
		{
			return;
		}
		if (someoneListening)
		{
			PubnubLocationSharingController.instance.OnDetectedFriendsAreListeningCallback();
		}
		else
		{
			PubnubLocationSharingController.instance.SetPublishingPaused(true);
		}
	}

	/// <summary>
	/// Subscribes to the channel of every friend among PeopleManager's people.
	/// </summary>
	public void SubscribeToAllFriends()
	{
		if (pubnub == null || PeopleManager.instance == null || PeopleManager.instance.People == null)
		{
			return;
		}
		foreach (KeyValuePair<string, Person> entry in PeopleManager.instance.People)
		{
			Person person = entry.Value;
			if (person.isMe || person.fpUser == null || !IsFriendId(person.parseUserId))
			{
				continue;
			}
			SubscribeToFriend(person.fpUser, true);
		}
	}

	/// <summary>
	/// Leaves every friend's channel; my own publishing is not touched.
	/// </summary>
	public void UnsubscribeReveivingFromAllFriends()
	{
		if (pubnub == null)
		{
			return;
		}
		foreach (string channel in new List<string>(subscribedChannels))
		{
			pubnub.Unsubscribe<object>(channel, OnUserMessage, OnConnect, OnDisconnect, OnError);
		}
		subscribedChannels.Clear();
	}

	/// <summary>
	/// Starts or stops receiving this friend's locations.
	/// </summary>
	public void SubscribeToFriend(FPUser fpUser, bool subscribe)
	{
		if (pubnub == null || fpUser == null || !IsFriendId(fpUser.Id))
		{
			return;
		}

		string channel = fpUser.Id;
		if (subscribe)
		{
			if (subscribedChannels.Add(channel))
			{
				pubnub.Subscribe<object>(channel, OnSubscribeMessage, OnConnect, OnError);
			}
		}
		else if (subscribedChannels.Remove(channel))
		{
			pubnub.Unsubscribe<object>(channel, OnUserMessage, OnConnect, OnDisconnect, OnError);
		}
		fpUser.isReceiving = subscribe;
	}

	/// <summary>
	/// Sends my location on my channel.
	/// </summary>
	public void PublishLocation(WorldLocation worldLocation)
	{
		if (pubnub == null || worldLocation == null || string.IsNullOrEmpty(uuid))
		{
			return;
		}
		MessageLocation message = new MessageLocation(uuid, worldLocation.Latitude, worldLocation.Longitude);
		pubnub.Publish<object>(uuid, message, OnPublished, OnError);
	}

	bool IsFriendId(string id)
	{
		return !string.IsNullOrEmpty(id) && id != "-1" && id != uuid;
	}

	/// <summary>
	/// A message on a friend's channel: [message, timetoken, channel].
	/// </summary>
	void OnSubscribeMessage(object result)
	{
		List<object> reply = result as List<object>;
		if (reply == null || reply.Count == 0)
		{
			return;
		}

		MessageLocation messageLocation = ToMessageLocation(reply[0]);
		if (messageLocation == null)
		{
			Debug.Log("PubnubExampleFM: not a location message: " + reply[0]);
			return;
		}
		if (PeopleManager.instance != null)
		{
			PeopleManager.instance.OnSharedLocationComingIn(new List<MessageLocation>() { messageLocation });
		}
	}

	static MessageLocation ToMessageLocation(object message)
	{
		Dictionary<string, object> fields = message as Dictionary<string, object>;
		object id, lat, lon;
		if (fields == null
			|| !fields.TryGetValue("parseUserId", out id)
			|| !fields.TryGetValue("latitude", out lat)
			|| !fields.TryGetValue("longitude", out lon)
			|| id == null || lat == null || lon == null)
		{
			return null;
		}
		try
		{
			return new MessageLocation(id.ToString(),
				Convert.ToSingle(lat, System.Globalization.CultureInfo.InvariantCulture),
				Convert.ToSingle(lon, System.Globalization.CultureInfo.InvariantCulture));
		}
		catch (Exception)
		{
			return null;
		}
	}

	void OnUserMessage(object result)
	{
		Debug.Log("PubnubExampleFM: " + Describe(result));
	}

	void OnConnect(object result)
	{
		Debug.Log("PubnubExampleFM connect: " + Describe(result));
	}

	void OnDisconnect(object result)
	{
		Debug.Log("PubnubExampleFM disconnect: " + Describe(result));
	}

	void OnPublished(object result)
	{
	}

	void OnError(PubnubClientError error)
	{
		Debug.LogWarning("PubnubExampleFM error: " + error);
	}

	static string Describe(object result)
	{
		List<object> reply = result as List<object>;
		return reply == null ? (result == null ? "null" : result.ToString()) : string.Join(",", reply.ConvertAll(item => item == null ? "null" : item.ToString()).ToArray());
	}

	void OnApplicationQuit()
	{
		if (pubnub != null)
		{
			pubnub.EndPendingRequests();
		}
	}

	void OnDestroy()
	{
		if (pubnub != null)
		{
			pubnub.EndPendingRequests();
			pubnub = null;
		}
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
