/*
 * Counts open loading requests and fades a two-panel overlay in or out to match. Callers get an
 * Instance handle from Show and give it back through Hide. Each of these calls changes the
 * instances list and then runs UpdateVisibility, which picks the label and background opacity and
 * restarts the alpha tweens. The GameObject is activated when showing begins, and the background
 * tween callback deactivates it once its alpha reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;

public class LoadingScreen : MonoBehaviour
{
	public UIPanel background;
	public UIPanel foreground;
	public UILabel	labelStatus;
	public UILabel	labelTimer;

	#region Public class definition
	/// <summary>
	/// Public handle type. Its constructor is protected, so only the nested InstanceInternal can
	/// create one and expose its fields.
	/// </summary>
	public class Instance : TerrainFacade.LoadingScreenHandle
	{
		protected bool transparentColor; // Add support for non transparent loading screens (dark screen on top of terrain)
		protected string label;
		protected string debugLabel;
		
		protected Instance(LoadingScreen owner_, bool transparentColor_, string label_, string debugLabel_)
		{
			// No access to instance creation from outside the LoadingScreen
			transparentColor = transparentColor_;
			label = label_;
			debugLabel = debugLabel_;
		}
	}
	#endregion

	#region Internal private definition
	private class InstanceInternal : Instance
	{
		public InstanceInternal(LoadingScreen owner_, bool transparentColor_, string label_, string debugLabel_) : base (owner_, transparentColor_, label_, debugLabel_)
		{
		}

		public bool IsTransparent()
		{
			return transparentColor;
		}

		public string Label
		{
			get { return label; }
		}

		public string DebugLabel
		{
			get { return debugLabel; }
		}
	}
	#endregion

	private float timer;
	private float backgroundAlphaTarget;
	private float foregroundAlphaTarget;

	private List<InstanceInternal> instances = new List<InstanceInternal>();

	private void Start()
	{
		if(CurrentApplicationInfo.IsProduction()){
			// In production the timer label is destroyed, and Update then sees it as null and
			// stops writing to it.
			Destroy (labelTimer);
		}
	}

	public void Init()
	{
		InitTweans(0, 0, 0, 0);
	}

	private void InitTweans(float backgroundStartValue, float backgroundEndValue, float foregroundStartValue, float foregroundEndValue)
	{
		// Cancelling first stops earlier tweens on this object from overwriting the new targets.
		LeanTween.cancel(gameObject);
		backgroundAlphaTarget = backgroundEndValue;
		foregroundAlphaTarget = foregroundEndValue;

		CreateLeanTwean(OnTweanBackground, backgroundStartValue, backgroundEndValue);
		CreateLeanTwean(OnTweanForeground, foregroundStartValue, foregroundEndValue);
	}

	private void CreateLeanTwean(System.Action<float> action, float currentValue, float toValue)
	{
		// Each fade takes 0.7 seconds with ease-in-out. Estimated time keeps it running when the
		// time scale is changed.
		LTDescr lean = LeanTween.value(gameObject, action, currentValue, toValue, 0.7f);
		lean.setEase(LeanTweenType.easeInOutQuad).setUseEstimatedTime(true);
	}
	
	public bool IsLoading()
	{
		// Being active means loading, because the object is deactivated only after the fade-out
		// ends.
		return gameObject.activeSelf;
	}

	public bool IsBlending()
	{
		// Blending lasts while either panel's alpha is more than 0.00001 away from its target.
		return Mathf.Abs(backgroundAlphaTarget - background.alpha) > 0.00001f || Mathf.Abs(foregroundAlphaTarget - foreground.alpha) > 0.00001f;
	}

	public Instance Show(bool transparentColor, string customLabel, string debugLabel)
	{
		// An empty label falls back to the default loading message.
		if (string.IsNullOrEmpty(customLabel))
		{
			customLabel = LocalizationUtils.LoadingMessageMakingMountains;
		}

		InstanceInternal instance = new InstanceInternal(this, transparentColor, customLabel, debugLabel);
		instances.Add(instance);
		UpdateVisibility();
		return instance;
	}

	public void Hide(ref Instance instance)
	{
		// Each check logs and carries on. The ref parameter is set to null at the end, so the
		// caller's variable no longer holds the handle.
		if (instance == null)
		{
			Debug.LogError("Instance is null, are you trying to call Hide twice on same instance?");
		}

		InstanceInternal instance_ = instance as InstanceInternal;
		if (instance_ == null)
		{
			Debug.LogError("Internal error: "+instance + " shoudl have type InstanceInternal");
		}

		if (instances.Remove(instance_) == false)
		{
			Debug.LogError("Failed to find instance");
		}

		UpdateVisibility();

		instance = null;
	}

	private void UpdateVisibility()
	{
		bool shouldShow = instances.Count > 0;
		bool transparentColor = true;

		string label = string.Empty;
		if (instances.Count > 0)
		{
			// The newest instance supplies the label unless some instance is opaque. In that case
			// the last opaque one in list order wins and the background becomes opaque. For
			// example, [opaque A, transparent B] shows A's label at alpha 1.
			InstanceInternal lastInstance = instances[instances.Count - 1];
			foreach (InstanceInternal i in instances)
			{
				if (i.IsTransparent() == false)
				{
					transparentColor = false;
					lastInstance = i;
				}
			}
			
			label = lastInstance.Label;
			if (CurrentApplicationInfo.IsProduction() == false)
			{
				label = label + "\n(" + lastInstance.DebugLabel + ")";
			}

			labelStatus.text = label;
		}
		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!LoadingScreen.UpdateVisibility(), shouldShow: " + shouldShow + " transparentColor: " +  transparentColor + " instances: " + instances.Count + " Label: '" + label + "'");

		// The background goes to 0.35 for transparent loads, to 1 for opaque ones and to 0 when
		// nothing remains; the foreground goes to 1 or 0.
		float targetAlpha = transparentColor ? 0.35f : 1f;
		// This is read before InitTweans replaces foregroundAlphaTarget, so it holds the previous
		// state. The activity indicator therefore changes only on a real switch between shown and
		// hidden.
		bool wasShown = foregroundAlphaTarget > 0f;
		InitTweans(background.alpha, shouldShow ? targetAlpha : 0f, foreground.alpha, shouldShow ? 1 : 0);

		if (wasShown != shouldShow)
		{
			if (shouldShow)
			{
				gameObject.SetActive(shouldShow);
				timer = 0f;
			}

			if (shouldShow)
			{
				Handheld.StartActivityIndicator();
			}
			else
			{
				Handheld.StopActivityIndicator();
			}
		}
	}

	private void Update()
	{
		if (labelTimer != null)
		{
			timer += Time.deltaTime;
			labelTimer.text = timer.ToString("0.00") + " sec";
		}
	}

	private void OnTweanBackground(float value)
	{
		background.alpha = value;
		// Deactivates the screen only when fading to zero and the alpha has nearly reached it.
		if (backgroundAlphaTarget == 0f && value <= 0.001f) gameObject.SetActive(false);
	}

	private void OnTweanForeground(float value)
	{
		foreground.alpha = value;
	}
}
