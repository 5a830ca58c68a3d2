/*
 * Keeps a cache of live lift and piste statuses fetched from a JSON feed and answers per-id
 * queries from it. Start loads two id mapping lists from the selected area's map objects. It then
 * runs a coroutine that fetches the feed, parses it and waits 900 seconds before fetching again.
 * Queries first translate a map id through the mappings, then look it up in the lift or piste
 * cache. Until the first successful fetch they report data as not available.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using AssemblyCSharp;
using System.Xml.Serialization;

public class TordelorOpeningsInfoController : MonoBehaviour 
{
	#region const
	const int kUpdateInterval = 900;
	const string kAddressDevelopment = "http://app-preprod.resort.example/rest/openings";
	const string kAddressProduction = "http://app-preprod.resort.example/rest/openings";
	const string kLiveStatusLiftMappingsFilename = "LiveStatusLiftMappings.xml";
	const string kLiveStatusPisteMappingsFilename = "LiveStatusPisteMappings.xml";
	#endregion

	#region Parser
	/// <summary>
	/// Holds one kind of opening keyed by feed id. A later parse overwrites entries with the same
	/// id, and ids missing from the new response keep their earlier entry.
	/// </summary>
	class Entries
	{
		class Entry
		{
			public enum State
			{
				Closed, OpeningSoon, Open
			}
			public string id;
			public string name;
			public TimeSpan startTime;
			public TimeSpan workStartTime;
			public TimeSpan workEndTime;
			public Entry.State state;
			public bool workHoursFailed;
		}
		Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

		public void Parse(JSONNode entriesNode, string name)
		{
			// Field names are the prefix plus a suffix, so the "lft" prefix reads "lft_uuid",
			// "lft_state" and so on.
			string kIdName = name + "_uuid";
			string kNameName = name + "_name";
			string kStartTimeModName = name + "_start_time_mod";
			string kWorkStartTimeName = name + "_start_time";
			string kWorkEndTimeName = name + "_end_time";
			string kStateName = name + "_state";

			foreach (JSONNode det in entriesNode.Childs) {
				// Each entry is parsed on its own, so an exception such as an unknown state code
				// skips only that entry.
				try {
					Entry entry = new Entry();
					entry.id = (string)det[kIdName];
					entry.name = (string)det[kNameName];
					entry.state = ParseState((string)det[kStateName]);

					// An opening-soon entry without a parseable start time is stored as closed, so
					// it never reports minutes until opening.
					if(entry.state == Entry.State.OpeningSoon && !TimeSpan.TryParse(det[kStartTimeModName], out entry.startTime)) {
						entry.state = Entry.State.Closed;
						Debug.LogWarning("Failed to parse 'opening soon' hours for entry: " + entry.name + ". Entry: " + det.ToString());
					}
					entry.workHoursFailed = false;
					if(!TimeSpan.TryParse(det[kWorkStartTimeName], out entry.workStartTime)) {
						entry.workHoursFailed = true;
					}
					if(!TimeSpan.TryParse(det[kWorkEndTimeName], out entry.workEndTime)) {
						entry.workHoursFailed = true;
					}
					if(entry.workHoursFailed) {
						Debug.LogWarning("Cannot parse work hours for entry: " + entry.name + ". Entry: " + det.ToString());
					}
					// If one response holds the same id twice, the later entry wins.
					entries[entry.id] = entry;
				}catch(Exception ex) {
					Debug.LogError("Failed to parse JSON entry. \n\nNode:\n " + det.ToString() + " \n\nException: " + ex);
				}
			}
		}

		/// <summary>
		/// Maps the feed's state codes to the three states. Any code not listed throws.
		/// </summary>
		private static Entry.State ParseState(string state)
		{
			//O - Open
			//P - Pre-opening
			//F - Closed
			//H - Holiday Closing
			//HP - Holiday Pre-opening (Means: Due to near holiday - closed, but will open soon
			if(state == "O") {
				return Entry.State.Open;
			}else if(state == "P") {
				return Entry.State.OpeningSoon;
			}else if(state == "F" || state == "H" || state == "HP") {
				return Entry.State.Closed;
			}else
				throw new Exception("Parsing JSON entry failed. Found unknown entry state: " + state);
		}

		public string GetWorkHours(string id)
		{
			Entry entry = null;
			if(!entries.TryGetValue(id, out entry)) {
				return "-";
			}
			if(entry.workHoursFailed) {
				return "-";
			}
			// Adding the time span to DateTime.MinValue lets it be formatted as a clock time. For
			// example, 8:30 and 16:45 give "08:30 - 16:45".
			var workStart = (DateTime.MinValue.Add(entry.workStartTime)).ToString("HH:mm");
			var workEnd = (DateTime.MinValue.Add(entry.workEndTime)).ToString("HH:mm");
			return string.Format("{0} - {1}", workStart, workEnd);
		}

		/// <summary>
		/// For an unknown id, returns false with open set to false and -1 minutes. Otherwise
		/// returns true, with a minute count only for opening-soon entries whose start time has not
		/// passed.
		/// </summary>
		public bool GetStatus(string id, out bool open, out int openingInNMinutes)
		{
			Entry entry = null;
			if(!entries.TryGetValue(id, out entry)) {
				open = false;
				openingInNMinutes = -1;
				return false;
			} else {
				open = entry.state == Entry.State.Open;
				
				if(entry.state == Entry.State.OpeningSoon) {
					var now = DateTime.Now;
					var timeOfDay = new TimeSpan(now.Hour, now.Minute, now.Second);

					if(timeOfDay <= entry.startTime) {
						// Whole minutes, truncated: a start of 09:30 checked at 09:12:40 gives 17.
						openingInNMinutes = (int)(entry.startTime.TotalMinutes - timeOfDay.TotalMinutes);
					}else {
						openingInNMinutes = -1;
					}
				}else {
					openingInNMinutes = -1;
				}
				return true;
			}
		}

	}
	#endregion

	#region Variables
	/// <summary>
	/// The openings feed's address; the scene may point it elsewhere (the host and tests point it
	/// at a local server).
	/// </summary>
	public string addressDevelopment = kAddressDevelopment;
	public string addressProduction = kAddressProduction;
	List<KeyValuePair<string, string>> liveStatusLiftMappings = new List<KeyValuePair<string, string>>();
	List<KeyValuePair<string, string>> liveStatusPisteMappings = new List<KeyValuePair<string, string>>();
	Entries lifts = new Entries();
	Entries pistes = new Entries();
	#endregion

	#region MonoBehaviour
	IEnumerator StatusUpdate()
	{
		while (true) {
			//Load statuses
			yield return StartCoroutine(LoadStatus());
			//Wait for next update
			yield return new WaitForSeconds(kUpdateInterval);
		}
	}

	IEnumerator LoadStatus()
	{
		// Picks the production or development address depending on the build. A network error only
		// logs and leaves the previous cache untouched.
		WWW request = new WWW(CurrentApplicationInfo.IsProduction() ? addressProduction : addressDevelopment);
		yield return request;
		if (request.error != null) {
			Debug.LogWarning("Failed to get openings status: " + request.error, this);

		} else {
			try {
				ParseStatus (request.text);
			}catch(Exception ex) {
				Debug.LogError ("Failed to parse openings status " + ex + "\n\nText:\n " + request.text);
			}
		}
	}

	void ParseStatus(string text)
	{
		var mainNode = JSON.Parse(text);
		var errorsNode = mainNode["errors"];
		// Errors reported in the response are only logged; the lift and piste lists are still
		// parsed.
		if (errorsNode != null) {
			Debug.LogWarning("Openings result contains errors: " + (string)errorsNode, this);
		}
		lifts.Parse (mainNode ["lift_openings"], "lft");
		pistes.Parse (mainNode ["track_openings"], "trk");
	}
	#endregion

	#region static functions
	void Start()
	{
		LoadLiveStatusMappings();
		StartCoroutine(StatusUpdate());
	}
	#endregion

	#region public functions
	public string GetLiftWorkHours(string id)
	{
		return lifts.GetWorkHours(GetLiveStatusId(liveStatusLiftMappings, id));
	}

	public bool GetLiftStatus(string id, out bool open, out int openingInNMinutes)
	{
		return lifts.GetStatus(GetLiveStatusId(liveStatusLiftMappings, id), out open, out openingInNMinutes);
	}

	public bool GetPisteStatus(string id, out bool open, out int openingInNMinutes)
	{
		return pistes.GetStatus(GetLiveStatusId(liveStatusPisteMappings, id), out open, out openingInNMinutes);
	}
	#endregion

	string GetLiveStatusId(List<KeyValuePair<string, string>> mappings, string id)
	{
		var info = id;

		if(mappings != null)
		{
			var matchingItem = mappings.Find(item => item.Key == id);
			// Find returns a default pair when no key matches, and then the id is used unchanged.
			// A null mapping list also leaves the id unchanged.
			if(!matchingItem.Equals(default(KeyValuePair<string, string>))) {
					info = matchingItem.Value;
			}
		}

		return info;
	}

	#region Private functions
	void LoadLiveStatusMappings()
	{
		// Each file is an XML list of pairs from a map id to a live-status id, read from the
		// selected area's map objects folder.
		var mapPath = AssetManager.Instance.GetSelectedAreaMapObjectsPath() + "/";
		liveStatusLiftMappings = AssetManager.LoadXmlSerializedAsset<List<KeyValuePair<string, string>>>(mapPath + kLiveStatusLiftMappingsFilename, LogLevel.Warning);
		liveStatusPisteMappings = AssetManager.LoadXmlSerializedAsset<List<KeyValuePair<string, string>>>(mapPath + kLiveStatusPisteMappingsFilename, LogLevel.Warning);
	}
	#endregion
}
