using AssemblyCSharp;
using UnityEngine;

public class SocialBarControllerSpeechBubble : MonoBehaviour, CommentsController.CommentCountListener
{
	public UILabel labelCommentCount;

	private ICommentableObject item;

	/// <summary>
	/// Shows the bubble for this object and asks for its comment count.
	/// </summary>
	public void InitItem(ICommentableObject commentableObject)
	{
		item = commentableObject;
		SetCount(0);
		if (item != null && CommentsController.HasInstance)
		{
			CommentsController.Instance.GetCommentCount(this, item.Id);
		}
	}

	/// <summary>
	/// Counts arrive for every object asked about; only this item's count is shown.
	/// </summary>
	public void OnCommentCountUpdate(string id, int commentCount)
	{
		if (this != null && item != null && item.Id == id)
		{
			SetCount(commentCount);
		}
	}

	private void SetCount(int count)
	{
		if (labelCommentCount != null)
		{
			labelCommentCount.text = count.ToString();
		}
	}
}
