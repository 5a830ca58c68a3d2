using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Messages stay until closed by their id; the newest open one is shown, and the bar hides when
/// none is left.
/// </summary>
public class UIStatusMessageController : MonoBehaviourSingleton<UIStatusMessageController>
{
	public GameObject messageContainer;
	public UILabel labelMessage;
	public GameObject activityIndicator;

	private class Message
	{
		public string id;
		public string text;
		public bool showActivityIndicator;
	}

	private readonly List<Message> messages = new List<Message>();

	protected override void Awake()
	{
		base.Awake();
		Refresh();
	}

	/// <summary>
	/// Shows the text under the id, replacing an earlier message of the same id.
	/// </summary>
	public void ShowMessage(string id, string text, bool showActivityIndicator)
	{
		messages.RemoveAll(m => m.id == id);
		messages.Add(new Message { id = id, text = text, showActivityIndicator = showActivityIndicator });
		Refresh();
	}

	public void CloseMessage(string id)
	{
		if (messages.RemoveAll(m => m.id == id) > 0)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		Message top = messages.Count > 0 ? messages[messages.Count - 1] : null;

		if (messageContainer != null)
		{
			messageContainer.SetActive(top != null);
		}
		if (labelMessage != null)
		{
			labelMessage.text = top != null ? top.text : string.Empty;
		}
		if (activityIndicator != null)
		{
			activityIndicator.SetActive(top != null && top.showActivityIndicator);
		}
	}
}
