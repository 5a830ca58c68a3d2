// Stand-in for NGUI: UIDragScrollView, passes drags on its object to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	protected virtual void OnPress(bool pressed)
	{
		if (scrollView != null && enabled) scrollView.Press(pressed);
	}

	/// <summary>Delta in screen pixels.</summary>
	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled) scrollView.Drag(delta * UIRoot.GetPixelSizeAdjustment(gameObject));
	}

	protected virtual void OnScroll(float delta)
	{
		if (scrollView != null && enabled) scrollView.Scroll(delta);
	}
}
