using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds each event (its properties, the area when asked, the time since a matching
/// LogTimeEvent) and keeps the people profile of the identified user. Nothing leaves the device:
/// events are written to the log only.
/// </summary>
public class AnalyticsController : MonoBehaviourSingleton<AnalyticsController>
{
	private const string kSessionEvent = "Session";

	private MixpanelSettings settings;

	private string distinctId;

	private readonly Dictionary<string, float> timedEvents = new Dictionary<string, float>();

	private readonly Dictionary<string, object> people = new Dictionary<string, object>();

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
		People_Set("Name", name);
		People_Set("Email", email);
		People_Set("IsVIP", isVIP);
		People_Set("FreeTrialActive", freeTrialActive);
		People_Set("LoginWithFacebook", loginWithFacebook);
	}

	public void People_Set(string property, object value)
	{
		people[property] = value;
	}

	/// <summary>
	/// Sets the property only when it has no value yet.
	/// </summary>
	public void People_SetOnce(string property, object value)
	{
		if (!people.ContainsKey(property))
		{
			people[property] = value;
		}
	}

	public void People_Increment(string property)
	{
		People_Increment(property, 1f);
	}

	public void People_Increment(string property, float amount)
	{
		object current;
		float value = 0f;
		if (people.TryGetValue(property, out current) && current is float)
		{
			value = (float)current;
		}
		people[property] = value + amount;
	}

	/// <summary>
	/// Adds the value to the property's list.
	/// </summary>
	public void People_Append(string property, string value)
	{
		GetPeopleList(property).Add(value);
	}

	/// <summary>
	/// Adds the value to the property's list unless it is there already.
	/// </summary>
	public void People_Union(string property, string value)
	{
		List<string> list = GetPeopleList(property);
		if (!list.Contains(value))
		{
			list.Add(value);
		}
	}

	private List<string> GetPeopleList(string property)
	{
		object current;
		List<string> list = null;
		if (people.TryGetValue(property, out current))
		{
			list = current as List<string>;
		}
		if (list == null)
		{
			list = new List<string>();
			people[property] = list;
		}
		return list;
	}
}
