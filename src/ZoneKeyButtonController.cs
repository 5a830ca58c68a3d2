/*
 * Watches the current zone each frame and, when it changes, hides all key menus, shows the key
 * button for any zone other than None and opens the aspect overlay for Aspect zones. A click on
 * the button opens the key menu matching the zone at that moment, and HideAllKeys hides each of
 * the seven key menus.
 */
using UnityEngine;
using AssemblyCSharp;

public class ZoneKeyButtonController : MonoBehaviour
{
    public GameObject keyButton;
    private ZoneType lastZoneType;
    private ZoneManager zoneManager;

    // Called Once After Awake
    private void Start()
    {
        keyButton.SetActive(false);

        // Cached here so Update, which Unity runs only after Start, can poll it each frame.
        zoneManager = Terrascope.Instance.ZoneManager;
    }

    // Called Every Frame
    private void Update()
    {
        ZoneType currentZoneType = zoneManager.CurrentZone;
        // lastZoneType starts at the enum's zero value, so if the first zone read equals it,
        // nothing fires and the button stays hidden from Start.
        if (lastZoneType != currentZoneType)
        {
            // Menus are hidden before the aspect overlay is shown, so the overlay stays open.
            FMMapUIController.instance.HideAllKeys();
            keyButton.SetActive(currentZoneType != ZoneType.None);

            if (currentZoneType == ZoneType.Aspect)
            {
                MenuControllerKeyAspectOverlay.instance.Show();
            }

            // Stored last so each zone switch is handled once, not every frame.
            lastZoneType = currentZoneType;
        }
    }

    public void HandleKeyButtonClick()
    {
        ZoneType currentZoneType = Terrascope.Instance.ZoneManager.CurrentZone;
        switch (currentZoneType)
        {
            case ZoneType.Gradient:
                MenuControllerKeyGradientMenu.instance.Show();
                break;
            case ZoneType.Aspect:
                MenuControllerKeyAspectMenu.instance.Show();
                break;
            case ZoneType.Altitude:
                MenuControllerKeyAltitudeMenu.instance.Show();
                break;
            case ZoneType.AvalancheHotSpot:
                MenuControllerAvalancheHotspotsMenu.instance.Show();
                break;
            case ZoneType.Crevasses:
                MenuControllerCrevassesMenu.Instance.Show();
                break;
            case ZoneType.OutOfBounds:
                // Zones without a dedicated menu share one colour menu, passed the zone's label
                // and its key colour from the app skin.
                MenuControllerKeyZoneColorMenu.instance.ShowWithLabelAndColor(LocalizationUtils.LabelZoneOutOfBounds, CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(currentZoneType));
                break;
            case ZoneType.Moguls:
                MenuControllerKeyZoneColorMenu.instance.ShowWithLabelAndColor(LocalizationUtils.LabelZoneMoguls, CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(currentZoneType));
                break;
            case ZoneType.Flats:
                MenuControllerKeyZoneColorMenu.instance.ShowWithLabelAndColor(LocalizationUtils.LabelZoneFlat, CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(currentZoneType));
                break;
            case ZoneType.Beginners:
                MenuControllerKeyZoneColorMenu.instance.ShowWithLabelAndColor(LocalizationUtils.LabelZoneBeginner, CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(currentZoneType));
                break;
            default:
                // Zones not listed, such as None, end up here and only log an error.
                Debug.LogError("Key button click for zone " + currentZoneType + " is not implemented");
                break;
        }
    }

    public void HideAllKeys()
    {
        MenuControllerAvalancheHotspotsMenu.instance.Hide();
        MenuControllerCrevassesMenu.Instance.Hide();
        MenuControllerKeyGradientMenu.instance.Hide();
        MenuControllerKeyZoneColorMenu.instance.Hide();
        MenuControllerKeyAspectMenu.instance.Hide();
        MenuControllerKeyAspectOverlay.instance.Hide();
        MenuControllerKeyAltitudeMenu.instance.Hide();
    }
}
