using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// The rows (MapObject, MapObjectLine, MapObjectsAll) do the switching; this menu names the kinds
/// of line and reads or sets their visibility on the managers.
/// </summary>
public class MenuControllerMapObjects : MenuController
{
	/// <summary>
	/// The kind of line a row switches. Other is a group row that only switches its sub-rows.
	/// </summary>
	public enum LineType
	{
		Pistes,
		OffPistes,
		Lifts,
		Roads,
		Routes,
		Tracks,
		Other
	}

	[Header("MapObjects")]
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	protected static MenuControllerMapObjects _instance;

	public static MenuControllerMapObjects instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerMapObjects)GameObject.FindObjectOfType(typeof(MenuControllerMapObjects));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerMapObjects in the scene.");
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
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
		if (buttonBackToPreviousMenu)
			buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
	}

	/// <summary>
	/// A group row's state from its sub-rows' states: 1 when all are on, 0 when all are off, 2 when mixed.
	/// </summary>
	public static int GetGroupVisibility(IEnumerable<int> subRowValues)
	{
		int on = 0, off = 0;
		foreach (int v in subRowValues)
		{
			if (v == 1) on++;
			else if (v == 0) off++;
			else if (v == 2) { on++; off++; }
		}
		return off == 0 && on > 0 ? 1 : on == 0 ? 0 : 2;
	}

	/// <summary>
	/// 0 when none of these lines shows, 1 when all do, 2 when some do (the rows' Off/On/Mixed).
	/// With useSpecificType, roads are only those of pathType. Other gives -1: it has no lines.
	/// </summary>
	public static int GetLineVisibility(LineType lineType, bool useSpecificType, PathType pathType)
	{
		Terrascope t = Terrascope.Instance;
		if (t == null)
			return -1;
		switch (lineType)
		{
		case LineType.Pistes: return t.PisteManager.IsAnyPisteEnabled ? 1 : 0;
		case LineType.OffPistes: return t.PisteManager.IsAnyOffPisteEnabled ? 1 : 0;
		case LineType.Lifts: return t.LiftManager.LiftsEnabled ? 1 : 0;
		case LineType.Tracks: return t.TrackManager != null && t.TrackManager.ManagedTracks != null && t.TrackManager.IsAnyTrackEnabled ? 1 : 0;
		case LineType.Roads:
			if (useSpecificType)
				return t.RoadManager.Visibility.IsTypeVisible(pathType) ? 1 : 0;
			List<PathType> types = t.RoadManager.Visibility.GetUsedTypes();
			return Count(types.FindAll(p => t.RoadManager.Visibility.IsTypeVisible(p)).Count, types.Count);
		case LineType.Routes:
			List<RouteManagedObject> routes = t.RouteManager.Items;
			return Count(routes.FindAll(r => r.Enabled).Count, routes.Count);
		default: return -1;
		}
	}

	static int Count(int on, int all)
	{
		return on == 0 ? 0 : on == all ? 1 : 2;
	}

	/// <summary>
	/// Shows or hides these lines; Other does nothing.
	/// </summary>
	public static void SetLineVisible(LineType lineType, bool useSpecificType, PathType pathType, bool on)
	{
		Terrascope t = Terrascope.Instance;
		if (t == null)
			return;
		switch (lineType)
		{
		case LineType.Pistes: t.PisteManager.ShowAllPistes(on); break;
		case LineType.OffPistes: t.PisteManager.ShowAllOffPistes(on); break;
		case LineType.Lifts: t.LiftManager.LiftsEnabled = on; break;
		case LineType.Tracks:
			if (t.TrackManager != null && t.TrackManager.ManagedTracks != null)
				t.TrackManager.ShowTracks(on);
			break;
		case LineType.Roads:
			if (useSpecificType)
				t.RoadManager.Visibility.SetTypeVisible(pathType, on);
			else
				foreach (PathType p in t.RoadManager.Visibility.GetUsedTypes())
					t.RoadManager.Visibility.SetTypeVisible(p, on);
			break;
		case LineType.Routes:
			foreach (RouteManagedObject r in t.RouteManager.Items)
				r.Enabled = on;
			break;
		}
	}
}
