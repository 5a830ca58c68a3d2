using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// A link is remembered (haveDeepLink) while the download scenes bring up the map, and carried
/// out once the map scene is in; a later link replaces an earlier one.
/// </summary>
public class DeepLinksController : MonoBehaviourSingleton<DeepLinksController>
{
	private enum LinkTarget
	{
		None,
		Map,
		PistesPage,
		Piste,
		LiftsPage,
		POIPage,
		ZonesPage
	}

	public MenuControllerBase pistesPage;
	public MenuControllerBase liftsPage;
	public MenuControllerBase poiPage;
	public MenuControllerBase zonesPage;
	public TordelorPisteDetails pisteDetailsPage;

	/// <summary>
	/// How long a piste link waits in the map for the pistes to load before it is dropped.
	/// </summary>
	public float pisteLinkTimeout = 10f;

	private LinkTarget pending = LinkTarget.None;
	private string pendingPisteId;
	private float mapReadyTime = -1f;

	public bool haveDeepLink
	{
		get { return pending != LinkTarget.None; }
	}

	public void CancelDeepLinks()
	{
		pending = LinkTarget.None;
		pendingPisteId = null;
		mapReadyTime = -1f;
	}

	public void OpenMap()
	{
		Request(LinkTarget.Map);
	}

	public void OpenPistesPage()
	{
		Request(LinkTarget.PistesPage);
	}

	/// <summary>
	/// Highlights the piste with this id and opens its details page.
	/// </summary>
	public void HighlightPiste(string id)
	{
		Request(LinkTarget.Piste);
		pendingPisteId = id;
	}

	public void OpenLiftsPage()
	{
		Request(LinkTarget.LiftsPage);
	}

	public void OpenPOIPage()
	{
		Request(LinkTarget.POIPage);
	}

	public void OpenZonesPage()
	{
		Request(LinkTarget.ZonesPage);
	}

	void Update()
	{
		if (pending == LinkTarget.None || !IsMapReady())
		{
			return;
		}

		if (mapReadyTime < 0)
		{
			mapReadyTime = Time.realtimeSinceStartup;
		}

		if (Carry())
		{
			CancelDeepLinks();
		}
		else if (Time.realtimeSinceStartup - mapReadyTime > pisteLinkTimeout)
		{
			Debug.LogWarning("Deep link dropped: piste " + pendingPisteId + " not found");
			CancelDeepLinks();
		}
	}

	private void Request(LinkTarget target)
	{
		pending = target;
		pendingPisteId = null;
		mapReadyTime = -1f;
	}

	private static bool IsMapReady()
	{
		UIMainController ui = UIMainController.instance;
		return ui != null && ui.IsInMapScene() && Terrascope.Instance != null &&
			!(SceneLoader.HasInstance && SceneLoader.Instance.IsLaunchingScenes());
	}

	/// <summary>
	/// True when the link was carried out; a piste link waits until its piste is loaded.
	/// </summary>
	private bool Carry()
	{
		switch (pending)
		{
			case LinkTarget.PistesPage:
				OpenPage(pistesPage);
				return true;
			case LinkTarget.LiftsPage:
				OpenPage(liftsPage);
				return true;
			case LinkTarget.POIPage:
				OpenPage(poiPage);
				return true;
			case LinkTarget.ZonesPage:
				OpenPage(zonesPage);
				return true;
			case LinkTarget.Piste:
				return ShowPiste(pendingPisteId);
			default:
				return true;
		}
	}

	private bool ShowPiste(string id)
	{
		PisteManager pisteManager = Terrascope.Instance.PisteManager;
		if (pisteManager == null || string.IsNullOrEmpty(id))
		{
			return string.IsNullOrEmpty(id);
		}

		PisteManagedObject piste = pisteManager.GetPisteById(id, false) ?? pisteManager.GetPisteById(id, true);
		if (piste == null)
		{
			return false;
		}

		pisteManager.HighlightById(id, true);
		if (pisteDetailsPage != null)
		{
			pisteDetailsPage.SetData(piste);
			OpenPage(pisteDetailsPage);
		}
		return true;
	}

	private static void OpenPage(MenuControllerBase page)
	{
		if (page != null && PageSwitcher.instance != null)
		{
			PageSwitcher.instance.OpenPage(page, true);
		}
	}
}
