using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Opened from the key button while the altitude zone is on.
/// </summary>
public class MenuControllerKeyAltitudeMenu : MenuController
{
	[Header("KeyAltitudeMenu")]
	public UIButton buttonCloseMenu;
	public UILabel labelTitle;

	protected static MenuControllerKeyAltitudeMenu _instance;

	public static MenuControllerKeyAltitudeMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerKeyAltitudeMenu)GameObject.FindObjectOfType(typeof(MenuControllerKeyAltitudeMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerKeyAltitudeMenu in the scene.");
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

	protected override void Start()
	{
		base.Start();
		if (buttonCloseMenu)
		{
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "Hide"));
		}
	}

	public override void Show()
	{
		base.Show();
		if (labelTitle)
			labelTitle.text = LocalizationUtils.MenuKeyAltitudeIntervals;
	}

	/// <summary>
	/// Gets a template row ready to be copied: every sibling except the template and the objects to
	/// keep is destroyed (the copies of an earlier run), and the template is hidden.
	/// </summary>
	public static void PrepareTemplate(GameObject template, params GameObject[] otherObjectsToKeep)
	{
		Transform parent = template.transform.parent;
		if (parent != null)
		{
			List<GameObject> keep = new List<GameObject>(otherObjectsToKeep ?? new GameObject[0]);
			keep.Add(template);
			List<GameObject> toDestroy = new List<GameObject>();
			for (int i = 0; i < parent.childCount; i++)
			{
				GameObject child = parent.GetChild(i).gameObject;
				if (!keep.Contains(child))
					toDestroy.Add(child);
			}
			foreach (GameObject go in toDestroy)
				Object.Destroy(go);
		}
		template.SetActive(false);
	}

	/// <summary>
	/// Returns an active copy of the template beside it, under the same parent.
	/// </summary>
	public static GameObject CopyTemplate(GameObject template)
	{
		Transform parent = template.transform.parent;
		GameObject copy = parent != null ? NGUITools.AddChild(parent.gameObject, template) : (GameObject)Object.Instantiate(template);
		copy.transform.localPosition = template.transform.localPosition;
		copy.transform.localRotation = template.transform.localRotation;
		copy.transform.localScale = template.transform.localScale;
		copy.SetActive(true);
		return copy;
	}
}
