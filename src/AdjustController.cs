using com.adjust.sdk;
using UnityEngine;

/// <summary>
/// Each Ski_ call tracks the event token set in the inspector; the events stay on the device and
/// are written to the log only.
/// </summary>
public class AdjustController : MonoBehaviourSingleton<AdjustController>
{
	public AdjustEnvironment environment = AdjustEnvironment.Sandbox;

	[Header("Ski event tokens")]
	public string skiRegisterToken;
	public string skiPurchaseMonthlyToken;
	public string skiPurchaseYearlyToken;
	public string skiDownloadMapFinishedToken;

	public void Ski_Register()
	{
		TrackEvent("Ski_Register", skiRegisterToken);
	}

	public void Ski_PurchaseMonthly()
	{
		TrackEvent("Ski_PurchaseMonthly", skiPurchaseMonthlyToken);
	}

	public void Ski_PurchaseYearly()
	{
		TrackEvent("Ski_PurchaseYearly", skiPurchaseYearlyToken);
	}

	public void Ski_DownloadMapFinished()
	{
		TrackEvent("Ski_DownloadMapFinished", skiDownloadMapFinishedToken);
	}

	private void TrackEvent(string eventName, string token)
	{
		if (string.IsNullOrEmpty(token))
		{
			Debug.LogWarning("Adjust: no token for " + eventName);
			return;
		}
		Debug.Log("Adjust event (" + environment + "): " + eventName + " " + token);
	}
}
