/*
 * Polls Unity's reported network reachability from Update and caches the result for other code to
 * read through the two properties. The check reflects whether a network is reachable, not whether
 * any server answers.
 */
using UnityEngine;

//This class is used to check internet connection
public class InternetChecker : MonoBehaviourSingleton<InternetChecker>
{
	//Cellular network
	private const bool allowCarrierDataNetwork = true;

	private float _timer = 0.0f;                 // Timer for update check interval
	private const float kUpdateInterval = 5f;    // Check interval in seconds
	private const int timeOut = 20;

	private bool isInternetChecked = false;
	/// <summary>
	/// Starts true, so readers see "available" before any check has run; IsInternetChecked tells
	/// them whether a real check has happened.
	/// </summary>
	private bool internetIsAvailable = true;
	
	public delegate void InternetCheckResult (bool isSuccessful);

	void Update() 
	{
		// Because _timer starts at zero, the first check runs on the first frame.
		_timer -= Time.deltaTime;
		if (_timer < 0)
		{
			CheckInternet ();
			_timer = kUpdateInterval;
		}
	}
 
	public bool IsInternetAvailable
	{
		get
		{
			return internetIsAvailable;
		}
	}

	public bool IsInternetChecked
	{
		get
		{
			return isInternetChecked;
		}
	}

	//This function checks internet every 5 seconds
	private void CheckInternet()
	{
		bool hasInternet;

		// Carrier data and local network both count as available; NotReachable and any other value
		// count as unavailable.
		switch (Application.internetReachability)
		{
		case NetworkReachability.NotReachable:
			hasInternet = false;
			break;
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			hasInternet = true;
			break;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			hasInternet = true;
			break;
		default:
			hasInternet = false;
			break;
		}


		if(hasInternet == false)
		{
			SetInternetStatus(false);
			return;
		}

		SetInternetStatus (true);
	}

	/// <summary>
	/// Once this has been called, IsInternetChecked stays true.
	/// </summary>
	private void SetInternetStatus(bool available)
	{
		internetIsAvailable = available;
		isInternetChecked = true;
	}
}
