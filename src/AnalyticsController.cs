using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds each event (its properties, the area when asked, the time since a matching
/// LogTimeEvent). Nothing leaves the device: events are written to the log only.
/// </summary>
public class AnalyticsController : MonoBehaviourSingleton<AnalyticsController>
{
	private const string kSessionEvent = "Session";

	private MixpanelSettings settings;

	private string distinctId;

	private readonly Dictionary<string, float> timedEvents = new Dictionary<string, float>();

	void Start()
	{
		if (CurrentApplicationInfo.HasInstance)
		{
			settings = CurrentApplicationInfo.GetMixpanelSettings();
		}
		Debug.Log("Analytics: " + (settings != null && !string.IsNullOrEmpty(settings.AppToken) ? "token set" : "no token") + "; events stay on the device");
		LogSessionStart();
	}

	void OnApplicationQuit()
	{
		LogSessionEnd();
	}

	public void LogEvent(string eventName)
	{
		LogEvent(eventName, null);
	}

	public void LogEvent(string eventName, mixpanel.Value properties)
	{
		if (properties == null)
		{
			properties = new mixpanel.Value();
		}

		float startTime;
		if (timedEvents.TryGetValue(eventName, out startTime))
		{
			timedEvents.Remove(eventName);
			properties["Duration"] = (Time.realtimeSinceStartup - startTime).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
		}

		if (!string.IsNullOrEmpty(distinctId))
		{
			properties["DistinctId"] = distinctId;
		}

		Debug.Log("Analytics event: " + eventName + " " + properties.toStyledString());
	}

	public void LogAreaEvent(string eventName)
	{
		LogAreaEvent(eventName, null);
	}

	/// <summary>
	/// As LogEvent, with the chosen area ("country/area", or "None") added as "Area".
	/// </summary>
	public void LogAreaEvent(string eventName, mixpanel.Value properties)
	{
		if (properties == null)
		{
			properties = new mixpanel.Value();
		}

		UIMainController ui = UIMainController.instance;
		string area = (ui != null && ui.chosenArea != null) ? ui.chosenArea.CountryArea.ToString() : "None";
		properties["Area"] = area;

		LogEvent(eventName, properties);
	}

	/// <summary>
	/// Starts the clock for eventName; the next LogEvent of that name carries the seconds since.
	/// </summary>
	public void LogTimeEvent(string eventName)
	{
		timedEvents[eventName] = Time.realtimeSinceStartup;
	}

	public void LogSessionStart()
	{
		LogTimeEvent(kSessionEvent);
	}

	/// <summary>
	/// Logs the session with its length; does nothing when no session was started.
	/// </summary>
	public void LogSessionEnd()
	{
		if (timedEvents.ContainsKey(kSessionEvent))
		{
			LogEvent(kSessionEvent);
		}
	}

	/// <summary>
	/// Ties the events of this device to the given user id.
	/// </summary>
	public void MakeAlias(string alias)
	{
		distinctId = alias;
		Debug.Log("Analytics alias: " + alias);
	}

	public void SetUserInfo(string id, string name, string email, bool isVIP, bool freeTrialActive, bool loginWithFacebook)
	{
		distinctId = id;
	}

	/// <summary>
	/// The people profile calls: taken, and nothing is kept (no profile is read on the device).
	/// </summary>
	public void People_Set(string property, object value) { }
	public void People_SetOnce(string property, object value) { }
	public void People_Increment(string property) { }
	public void People_Increment(string property, float amount) { }
	public void People_Append(string property, string value) { }
	public void People_Union(string property, string value) { }
}
