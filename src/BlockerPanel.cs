using UnityEngine;

/// <summary>
/// Show puts the panel over the UI; the activity indicator can be shown on its own, in which case
/// turning it off also removes the panel.
/// </summary>
public class BlockerPanel : MonoBehaviourSingleton<BlockerPanel>
{
	/// <summary>
	/// The object that covers the screen (a child, so this component stays active).
	/// </summary>
	public GameObject panel;
	public GameObject activityIndicator;

	private bool shownForIndicatorOnly;

	protected override void Awake()
	{
		base.Awake();
		SetPanelActive(false);
		SetIndicatorActive(false);
	}

	private bool IsShowing
	{
		get { return panel != null && panel.activeSelf; }
	}

	public void Show(bool showActivityIndicator)
	{
		shownForIndicatorOnly = false;
		SetPanelActive(true);
		SetIndicatorActive(showActivityIndicator);
	}

	public void Hide()
	{
		shownForIndicatorOnly = false;
		SetIndicatorActive(false);
		SetPanelActive(false);
	}

	/// <summary>
	/// True blocks the screen with the indicator; false takes the indicator away, and the panel
	/// too when it was put up for the indicator.
	/// </summary>
	public void SetActivityIndicatorEnabled(bool enabled)
	{
		if (enabled)
		{
			bool wasShowing = IsShowing;
			SetPanelActive(true);
			SetIndicatorActive(true);
			shownForIndicatorOnly = shownForIndicatorOnly || !wasShowing;
		}
		else
		{
			SetIndicatorActive(false);
			if (shownForIndicatorOnly)
			{
				shownForIndicatorOnly = false;
				SetPanelActive(false);
			}
		}
	}

	private void SetPanelActive(bool active)
	{
		if (panel != null)
		{
			panel.SetActive(active);
		}
	}

	private void SetIndicatorActive(bool active)
	{
		if (activityIndicator != null)
		{
			activityIndicator.SetActive(active);
		}
	}
}
