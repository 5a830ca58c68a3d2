using System;
using System.Collections;
using UnityEngine;
using LitJson;

public class AtlasLoginDialog : MonoBehaviour
{
	const string kAtlasServerPref = "AtlasLoginDialog.AtlasServer";
	const string kBinnacleServerPref = "AtlasLoginDialog.BinnacleServer";

	// Batch mode takes the production or the staging pair; an empty one keeps the stored setting.
	public string productionAtlasServer;
	public string productionBinnacleServer;
	public string stagingAtlasServer;
	public string stagingBinnacleServer;

	public UIInput atlasServerInput;
	public UIInput binnacleServerInput;
	public UIInput usernameInput;
	public UIInput passwordInput;
	public UIButton okButton;
	public UIButton cancelButton;
	public UILabel statusLabel;

	private bool? answer;

	/// <summary>
	/// The Atlas host ("atlas.example.org", https) or a base URL with its scheme
	/// ("http://127.0.0.1:8080"); the API is under /api/v1/. Kept in PlayerPrefs.
	/// </summary>
	public string AtlasServer
	{
		get { return PlayerPrefs.GetString(kAtlasServerPref, string.Empty); }
		set { PlayerPrefs.SetString(kAtlasServerPref, value); }
	}

	/// <summary>
	/// The path segment service's base URL, ending in "/". Kept in PlayerPrefs.
	/// </summary>
	public string BinnacleServer
	{
		get { return PlayerPrefs.GetString(kBinnacleServerPref, string.Empty); }
		set { PlayerPrefs.SetString(kBinnacleServerPref, value); }
	}

	/// <summary>
	/// The session token sent as "Bearer" by Atlas; held for this run only.
	/// </summary>
	public string Key { get; private set; }

	public bool HasValues
	{
		get { return !string.IsNullOrEmpty(AtlasServer) && !string.IsNullOrEmpty(Key); }
	}

	public static string ApiAddress(string server)
	{
		return (server.Contains("://") ? server : "https://" + server) + "/api/v1/";
	}

	void Awake()
	{
		if (okButton != null) EventDelegate.Add(okButton.onClick, OnOkPressed);
		if (cancelButton != null) EventDelegate.Add(cancelButton.onClick, OnCancelPressed);
	}

	public void OnOkPressed()
	{
		answer = true;
	}

	public void OnCancelPressed()
	{
		answer = false;
	}

	public void ResetKey()
	{
		Key = null;
	}

	/// <summary>
	/// Shows the dialog until OK or Cancel. OK stores the servers and logs in with the name and
	/// password given; a failed login leaves Key empty and its reason in the status label.
	/// </summary>
	public IEnumerator ShowCo(CoroutineResult<bool> pressedOk)
	{
		gameObject.SetActive(true);
		if (atlasServerInput != null) atlasServerInput.value = AtlasServer;
		if (binnacleServerInput != null) binnacleServerInput.value = BinnacleServer;
		if (passwordInput != null) passwordInput.value = string.Empty;

		answer = null;
		while (answer == null)
		{
			yield return null;
		}

		if (answer.Value)
		{
			if (atlasServerInput != null) AtlasServer = atlasServerInput.value.Trim();
			if (binnacleServerInput != null) BinnacleServer = binnacleServerInput.value.Trim();
			PlayerPrefs.Save();

			yield return LoginCo(usernameInput != null ? usernameInput.value : string.Empty,
				passwordInput != null ? passwordInput.value : string.Empty);
		}

		gameObject.SetActive(false);
		pressedOk.val = answer.Value;
	}

	/// <summary>
	/// Asks for the login until it succeeds or the user cancels.
	/// </summary>
	public IEnumerator CheckCo(CoroutineResult<bool> loggedIn)
	{
		while (!HasValues)
		{
			CoroutineResult<bool> pressedOk = new CoroutineResult<bool>();
			yield return ShowCo(pressedOk);
			if (!pressedOk.val)
			{
				break;
			}
		}
		loggedIn.val = HasValues;
	}

	/// <summary>
	/// Logs in without the dialog, on the production or the staging servers.
	/// </summary>
	public IEnumerator LoginBatchMode(bool production, string username, string password)
	{
		string atlasServer = production ? productionAtlasServer : stagingAtlasServer;
		string binnacleServer = production ? productionBinnacleServer : stagingBinnacleServer;
		if (!string.IsNullOrEmpty(atlasServer)) AtlasServer = atlasServer;
		if (!string.IsNullOrEmpty(binnacleServer)) BinnacleServer = binnacleServer;

		yield return LoginCo(username, password);
		if (!HasValues)
		{
			Debug.LogError("Atlas batch login failed" + (statusLabel != null ? ": " + statusLabel.text : string.Empty));
		}
	}

	/// <summary>
	/// POSTs {"email", "password"} to the API's "sessions"; a 200 answer's "token" becomes Key.
	/// </summary>
	IEnumerator LoginCo(string username, string password)
	{
		Key = null;
		SetStatus(string.Empty);
		if (string.IsNullOrEmpty(AtlasServer))
		{
			SetStatus("No Atlas server set");
			yield break;
		}

		JsonData json = new JsonData();
		json["email"] = username;
		json["password"] = password;

		HTTP.Request request;
		try
		{
			request = new HTTP.Request("POST", ApiAddress(AtlasServer) + "sessions", json.Bytes());
		}
		catch (UriFormatException e)
		{
			SetStatus("Bad Atlas server: " + e.Message);
			yield break;
		}
		request.headers.Add("Content-Type", "application/json");
		yield return request.Send();

		if (request.exception != null)
		{
			SetStatus("Login failed: " + request.exception.Message);
		}
		else if (request.response.status != 200)
		{
			SetStatus("Login failed, HTTP status " + request.response.status);
		}
		else
		{
			try
			{
				JsonData data = JsonMapper.ToObject(request.response.Text);
				Key = data.IsObject ? data.String("token") : null;
			}
			catch (JsonException)
			{
			}
			if (string.IsNullOrEmpty(Key))
			{
				SetStatus("Login answer has no token");
			}
		}
	}

	void SetStatus(string text)
	{
		if (statusLabel != null) statusLabel.text = text;
	}
}
