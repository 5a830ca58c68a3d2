// Stand-in for NGUI: AnimatedColor, copies its colour onto the object's widget every frame (for animations).
using UnityEngine;

public class AnimatedColor : MonoBehaviour
{
	public Color color = Color.white;

	[System.NonSerialized] UIWidget mWidget;

	protected virtual void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		LateUpdate();
	}

	protected virtual void LateUpdate()
	{
		if (mWidget != null) mWidget.color = color;
	}
}
