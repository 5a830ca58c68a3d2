using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The last page of the history is the one showing; opening a page hides the one before it, and
/// going back hides the top page and shows the one below.
/// </summary>
public class PageSwitcher : MonoBehaviour
{
	protected static PageSwitcher _instance;

	private readonly List<MenuControllerBase> history = new List<MenuControllerBase>();

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static PageSwitcher instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(PageSwitcher)) as PageSwitcher;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of PageSwitcher in the scene.");
				}
			}
			return _instance;
		}
	}

	private MenuControllerBase CurrentPage
	{
		get
		{
			DropDestroyedPages();
			return history.Count > 0 ? history[history.Count - 1] : null;
		}
	}

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Hides the current page and shows this one on top of the history; clearHistory starts a new
	/// history with this page alone.
	/// </summary>
	public void OpenPage(MenuControllerBase page, bool clearHistory = false)
	{
		if (page == null)
		{
			Debug.LogWarning("PageSwitcher.OpenPage: no page");
			return;
		}

		MenuControllerBase current = CurrentPage;
		if (current != null && current != page)
		{
			current.Hide();
		}

		if (clearHistory)
		{
			history.Clear();
		}
		history.Remove(page);
		history.Add(page);

		page.Show();
	}

	/// <summary>
	/// Replaces the history with the given pages and shows the last one; going back then walks
	/// through the others in reverse.
	/// </summary>
	public void OpenPageWithHistory(params MenuControllerBase[] pages)
	{
		MenuControllerBase current = CurrentPage;
		history.Clear();

		foreach (MenuControllerBase page in pages)
		{
			if (page != null)
			{
				history.Remove(page);
				history.Add(page);
			}
		}

		MenuControllerBase top = CurrentPage;
		if (current != null && current != top)
		{
			current.Hide();
		}
		foreach (MenuControllerBase page in history)
		{
			if (page != top && page.IsShowing())
			{
				page.Hide();
			}
		}
		if (top != null)
		{
			top.Show();
		}
	}

	/// <summary>
	/// Hides the current page and shows the one before it; with nothing before it the page just
	/// closes.
	/// </summary>
	public void GoBack()
	{
		MenuControllerBase current = CurrentPage;
		if (current == null)
		{
			return;
		}

		current.Hide();
		history.RemoveAt(history.Count - 1);

		MenuControllerBase previous = CurrentPage;
		if (previous != null)
		{
			previous.Show();
		}
	}

	/// <summary>
	/// Hides the current page and forgets the history, leaving the map (or scene) uncovered.
	/// </summary>
	public void CloseMenu()
	{
		MenuControllerBase current = CurrentPage;
		if (current != null)
		{
			current.Hide();
		}
		history.Clear();
	}

	private void DropDestroyedPages()
	{
		history.RemoveAll(page => page == null);
	}
}
