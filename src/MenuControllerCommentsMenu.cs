/*
 * Lists the comments on one commentable object, newest first, and lets a signed-in user post a new
 * one. InitMenuItems makes the object current, empties the list and starts LoadComments. Each
 * coroutine checks that its object is still the current one before touching rows, so results for
 * an object that was replaced are dropped. Rows are made from the prefab under the container,
 * tracked in listItems and destroyed on the next clear. The table is repositioned after each
 * change. The close and back buttons are wired on the first Show only.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Comments come through CommentsController, which caches them per object and fetches them from
/// FPManager. Each row shows the author and date on its first label and the text on its second.
/// </summary>
public class MenuControllerCommentsMenu : MenuController
{
	[Header("CommentsMenu")]
	public UILabel labelHeader;
	public GameObject listItemsContainerGO;
	public GameObject listItemPrefab;
	public UITable listItemsContainerTable;
	public UILabel labelNoItems;
	public UIInput inputComment;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private ICommentableObject commentableObject;
	private List<GameObject> listItems = new List<GameObject>();
	/// <summary>
	/// Set while a post coroutine runs; OnButtonPressPost ignores presses until then, so repeated
	/// taps do not post the same text twice.
	/// </summary>
	private bool isPosting;
	/// <summary>
	/// Guards the button wiring in Show, so each delegate is added once and not on every showing.
	/// </summary>
	private bool isFirstShowingEver = true;

	protected static MenuControllerCommentsMenu _instance;

	public static MenuControllerCommentsMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerCommentsMenu)GameObject.FindObjectOfType(typeof(MenuControllerCommentsMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerCommentsMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	public override void Awake()
	{
		base.Awake();
		MainMenuPanelGO.SetActive(false);
	}

	public override void Show()
	{
		base.Show();
		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			if (buttonBackToPreviousMenu)
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			isFirstShowingEver = false;
		}
		UIMainController.instance.SetCurrentPage(this);
	}

	/// <summary>
	/// Shows the comments of this object: the list is emptied at once and filled when they arrive.
	/// </summary>
	public void InitMenuItems(ICommentableObject item)
	{
		commentableObject = item;
		// A null item clears the header and starts no load.
		if (labelHeader)
			labelHeader.text = item != null ? item.Name.ToUpper() : string.Empty;
		if (inputComment)
			inputComment.value = string.Empty;
		ClearListItems();
		// Hidden until the load ends, so the empty-list label does not appear while comments are
		// still on their way.
		if (labelNoItems)
			labelNoItems.gameObject.SetActive(false);
		if (item != null)
			StartCoroutine(LoadComments(item));
	}

	IEnumerator LoadComments(ICommentableObject item)
	{
		CoroutineResult<bool> success = new CoroutineResult<bool>();
		List<FPComment> comments = new List<FPComment>();
		// The fetch fills success and comments; this coroutine resumes only when it has finished.
		yield return StartCoroutine(CommentsController.Instance.GetComments(item.Id, success, comments));

		// Another object may have been opened meanwhile.
		if (item != commentableObject)
			yield break;

		if (!success.val)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessageTitle, LocalizationUtils.ErrorMessageGetComments);
			yield break;
		}

		// Cleared again because a post that finished during the load may have added a row.
		ClearListItems();
		List<FPComment> sorted = new List<FPComment>(comments);
		// Sorts a copy in descending DatePosted order, since b is compared to a.
		sorted.Sort((a, b) => b.DatePosted.CompareTo(a.DatePosted));
		foreach (FPComment c in sorted)
			AddListItem(c);
		RefreshLayout();
	}

	void ClearListItems()
	{
		foreach (GameObject go in listItems)
		{
			if (go != null)
				Destroy(go);
		}
		listItems.Clear();
	}

	void AddListItem(FPComment comment)
	{
		GameObject go = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
		// Names count from 1: the first row is "Control_ListItem_Comment_1".
		go.name = "Control_ListItem_Comment_" + (listItems.Count + 1);
		UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
		string header = string.Format("{0}  {1}", comment.UserDisplayName, comment.DatePosted.ToString("dd.MM.yyyy"));
		// A prefab with a single label gets the header and the text on two lines of it; with no
		// labels the row stays blank.
		if (labels.Length >= 2)
		{
			labels[0].text = header;
			labels[1].text = comment.Comment;
		}
		else if (labels.Length == 1)
		{
			labels[0].text = header + "\n" + comment.Comment;
		}
		listItems.Add(go);
	}

	void RefreshLayout()
	{
		if (labelNoItems)
			labelNoItems.gameObject.SetActive(listItems.Count == 0);
		if (listItemsContainerTable)
			listItemsContainerTable.Reposition();
	}

	/// <summary>
	/// Posts the typed text as the signed-in user; the new comment goes to the top of the list.
	/// </summary>
	public void OnButtonPressPost()
	{
		if (isPosting || commentableObject == null || inputComment == null)
			return;
		string text = inputComment.value != null ? inputComment.value.Trim() : string.Empty;
		if (text.Length == 0)
			return;
		if (!FPUserManager.Instance.IsLoggedIn())
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessageTitle, LocalizationUtils.ErrorMessagePostComments);
			return;
		}
		StartCoroutine(PostComment(commentableObject, text));
	}

	IEnumerator PostComment(ICommentableObject item, string text)
	{
		isPosting = true;
		// Kept so that it can be shown as a row once the post succeeds, without fetching the
		// comments again.
		FPComment comment = new FPComment(FPUserManager.Instance.CurrentUser, text, item.MapObjectType, item.Id);
		CoroutineResult<bool> success = new CoroutineResult<bool>();
		yield return StartCoroutine(CommentsController.Instance.PostComment(item.Id, comment, success));
		isPosting = false;

		if (!success.val)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessageTitle, LocalizationUtils.ErrorMessagePostComments);
			yield break;
		}
		// Checked after the error popup, so a failure is still reported when another object is
		// open by now.
		if (item != commentableObject)
			yield break;

		// Cleared only on success, so a failed post keeps the typed text.
		inputComment.value = string.Empty;
		AddListItem(comment);
		// Newest first: the new row moves to the top.
		listItems[listItems.Count - 1].transform.SetSiblingIndex(0);
		RefreshLayout();
	}
}
