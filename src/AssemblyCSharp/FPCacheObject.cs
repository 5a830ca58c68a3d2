/*
 * Serializable cache of areas, friend lists, store purchases and update timestamps. Areas are
 * merged by Id through CreateOrUpdateArea. Loading a saved list into a non-empty cache therefore
 * updates matching entries in place and appends the rest. After a load, AfterLoadCache compares
 * the stored data version with the current one and passes the result to every area.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace AssemblyCSharp
{
[System.Serializable]
public class FPCacheObject {
	public List<FPStorePurchase> StorePurchasesList = new List<FPStorePurchase>();

	public FPCacheObject() {
		AreaList = new List<FPArea>();
		Friends = new List<FPUser>();
		SentFriendRequests = new List<FPUser>();
		ReceivedFriendRequests = new List<FPUser>();
	}

	public List<FPArea> AreaList {get;set;}
	public List<FPUser> Friends {get;set;}
	public List<FPUser> SentFriendRequests {get;set;}
	public List<FPUser> ReceivedFriendRequests {get;set;}

	public string dataVersion;

	public DateTime AreasLastUpdated;	
	public DateTime StorePurchasesLastUpdated;
	public DateTime AreasModelDataLastUpdated;
	public DateTime FreeRideCheckListDate;

	public string currencySymbol;

	[System.Obsolete("hasGrandMontetsArea is deprecated - we don't have demo area anymore.", true)]
	public bool hasGrandMontetsArea = false;


	public FPUser currentUser;
		
	public void AcceptFriendRequestFromList(string userId) {
		FPUser user = GetUserFromList(this.ReceivedFriendRequests, userId);
		this.Friends.Add(user);
		this.ReceivedFriendRequests.Remove(user);
	}
	
	public void RejectFriendRequestFromList(string userId) {
		FPUser user = GetUserFromList(this.ReceivedFriendRequests, userId);
		this.ReceivedFriendRequests.Remove(user);
	}

	public void SendFriendRequest(string userId) {
		// A user already in the sent list is not added twice.
		FPUser user = GetUserFromList(this.SentFriendRequests, userId);
		if (user == null) {
			this.SentFriendRequests.Add(new FPUser { Id = userId });
		}
	}
	
	public void RemoveFriendsFromList(string userId) {
		FPUser user = GetUserFromList(this.Friends, userId);
		this.Friends.Remove(user);
	}

	/// <summary>
	/// Linear search on exact Id; returns null when no entry matches.
	/// </summary>
	public FPUser GetUserFromList(List<FPUser> list, string id) {
		foreach (var item in list) {
			if(item.Id == id) {
				return item;
			}
		}
		return null;
	}

	public void CreateOrUpdateArea(FPArea area)
	{
		// An area with a new Id is added as the same instance. A known one is updated through
		// UpdateFields, which keeps its download state.
		FPArea a = GetAreaById(area.Id);

		if(a == null) {
			this.AreaList.Add(area);
		}
		else {
			a.UpdateFields(area);
		}
	}

	public FPArea GetAreaById(string id)
	{
		for (int i = 0; i < this.AreaList.Count; i++) {
			if(this.AreaList[i].Id == id) {
				return this.AreaList[i];
			}
		}
		return null;
	}

	public void CreateOrUpdateUserSubscription(FPUserSubscription subscription)
	{
	}
	
	public void AfterLoadCache() {
		string version = CoreAssembly.DataVersion2Part;
		// A null stored version, as in a fresh cache, also counts as an upgrade. The new version
		// is stored at once, so a second call reports no upgrade.
		bool hadDataVersionUpgrade = (dataVersion!=version);
		this.dataVersion = version;

		foreach (var a in this.AreaList) {
			a.AfterLoadCache(hadDataVersionUpgrade);
		}
	}


    public void LoadAreaList()
	{
        var areaList = AssetManager.LoadBinarySerializedAsset<List<FPArea>>(AssetManager.Instance.GetFPAreaListPath(), LogLevel.Warning);
        // A missing or empty file still runs AfterLoadCache on the areas already held.
        if (areaList != null && areaList.Count > 0)
		{
            foreach (var area in areaList)
			{
				CreateOrUpdateArea(area);
			}
		}
		else
		{
			Debug.LogWarning("Cannot load AreaList from file, or it is empty.");
		}
		AfterLoadCache ();
	}

}
}
