/*
 * Builds the emergency-contact list for the current area and keeps a live GPS position readout on
 * the same panel. Each Show calls InitListItems, which destroys any earlier rows, reads
 * sosMenuItemsData, creates one prefab row per entry and repositions both tables two frames later.
 * The entries come from the area's configured SOS list when it has any; otherwise two fixed
 * entries are built from the chosen area's patrol and rescue numbers. While the menu is showing,
 * Update rewrites the location label every frame from the GPS device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

public class MenuControllerSOSMenu : MenuController
{
    public GameObject listItemsContainerGO;
    public GameObject listItemPrefab;
    public MenuController menuControllerRootParentMenu;
    public UIButton buttonCloseMenu;
    public UIButton buttonBackToPreviousMenu;
    public UILabel gpsLocationLabel;
    public UITable listItemsContainerTable;
    public UITable outerTable;
    /// <summary>
    /// Controllers of the rows currently in the scene; null when none exist, which
    /// ClearExistingListItems checks before destroying anything.
    /// </summary>
    private List<ListItemControllerSOSMenu> listItems;
    /// <summary>
    /// Cached by the instance getter after the first successful scene search.
    /// </summary>
    protected static MenuControllerSOSMenu _instance;

    /// <summary>
    /// Show runs on every opening, so this flag keeps the button delegates from being added again;
    /// without it each reopen would add another handler and one click would run it several times.
    /// </summary>
    private bool isFirstShowingEver = true;

    private void Awake()
    {
        // The panel starts hidden and is only activated by Show.
        MainMenuPanelGO.SetActive(false);
    }

    /// <summary>
    /// Builds a new list on every read. Each configured SOSInfo gives one entry: Name upper-cased
    /// becomes both header and call description, Title upper-cased the description, and the display
    /// and callable numbers are kept in separate fields. Three SOSInfo records give three entries;
    /// an empty list gives exactly two fallback entries (patrol, then mountain rescue).
    /// </summary>
    public static List<SOSMenuItemData> sosMenuItemsData
    {
        get
        {
            List<SOSMenuItemData> result = new List<SOSMenuItemData>();
            if (FPManager.Instance.CurrentArea.AreaConfig.SOSInfoList.Count > 0)
            {
                List<SOSInfo> l = FPManager.Instance.CurrentArea.AreaConfig.SOSInfoList;

                foreach (SOSInfo info in l)
                {
                    SOSMenuItemData itemData = new SOSMenuItemData();
                    itemData.labelCallDescription = itemData.labelHeader = info.Name.ToUpper();
                    itemData.labelDescriction = info.Title.ToUpper();
                    itemData.labelPhoneNr = info.DisplayNumber;
                    itemData.phoneNrToCall = info.CallableNumber;
                    result.Add(itemData);
                }
            }
            else
            {
                SOSMenuItemData itemData = new SOSMenuItemData();
                // The header wording depends on whether the application runs in its summer mode.
                itemData.labelHeader = CurrentApplicationInfo.IsSummer
                    ? LocalizationUtils.LabelRescuePatrol
                    : LocalizationUtils.LabelPistePatrol;
                itemData.labelCallDescription = itemData.labelDescriction = LocalizationUtils.MessageRescuePatrol;
                // Across these calls, true is used for the number shown in the label and false for
                // the number that is dialled.
                itemData.labelPhoneNr = UIMainController.instance.chosenArea.GetPistePatrolNumber(true);
                itemData.phoneNrToCall = UIMainController.instance.chosenArea.GetPistePatrolNumber(false);
                itemData.labelPhoneNr2 = UIMainController.instance.chosenArea.GetPistePatrolNumber2(true);
                itemData.phoneNrToCall2 = UIMainController.instance.chosenArea.GetPistePatrolNumber2(false);

                itemData.areaName = UIMainController.instance.chosenArea.SosAreaName;
                itemData.areaName2 = UIMainController.instance.chosenArea.SosAreaName2;

                result.Add(itemData);

                itemData = new SOSMenuItemData();
                // The null fallback keeps the header a non-null string.
                itemData.labelHeader = UIMainController.instance.chosenArea.MountainRescueDisplayName ?? string.Empty;
                itemData.labelCallDescription = itemData.labelDescriction = LocalizationUtils.MessageMountainRescue;
                itemData.labelPhoneNr = UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber(true);
                itemData.phoneNrToCall = UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber(false);

                itemData.areaName = UIMainController.instance.chosenArea.SosAreaName;
                itemData.areaName2 = UIMainController.instance.chosenArea.SosAreaName2;

                Debug.Log("UIMainController.instance.chosenArea.MountainRescueDisplayName:" +
                          UIMainController.instance.chosenArea.MountainRescueDisplayName);
                Debug.Log("UIMainController.instance.chosenArea.MountainRescueDisplayName2:" +
                          UIMainController.instance.chosenArea.MountainRescueDisplayName2);

                Debug.Log("UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(true):" +
                          UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(true));
                Debug.Log("UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(false):" +
                          UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(false));
                // The second rescue number is filled only when the second display name is not the
                // empty string; otherwise the second phone fields keep their defaults.
                if (UIMainController.instance.chosenArea.MountainRescueDisplayName2 != string.Empty)
                {
                    itemData.labelPhoneNr2 = UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(true);
                    itemData.phoneNrToCall2 = UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber2(false);
                }

                result.Add(itemData);
            }

            return result;
        }
    }

    private void InitListItems()
    {
        Debug.Log("MenuControllerSOSMenu.instance.InitListItems() !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

        Debug.Log("MenuControllerSOSMenu.InitListItems(), psite patrol display nr:" +
                  UIMainController.instance.chosenArea.GetPistePatrolNumber(true) + ",piste patrol nr:" +
                  UIMainController.instance.chosenArea.GetPistePatrolNumber(false) +
                  ",mountain resuce display nr:" +
                  UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber(true) +
                  ",mountain resuce nr:" +
                  UIMainController.instance.chosenArea.GetMountainRescuePhoneNumber(false));

        // Clearing first keeps repeated Show calls from stacking duplicate rows.
        ClearExistingListItems();
        listItems = new List<ListItemControllerSOSMenu>();

        for (int i = 0; i < sosMenuItemsData.Count; i++)
        {
            SOSMenuItemData itemData = sosMenuItemsData[i];

            // AddChild parents the new instance under the container; names are numbered from 1, so
            // the first row is Control_ListItem_SOSPage_1.
            GameObject listItemGO = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
            listItemGO.name = "Control_ListItem_SOSPage_" + (i + 1);

            // The prefab must carry this component; the as-cast gives null otherwise.
            ListItemControllerSOSMenu listItemController =
                listItemGO.GetComponent(typeof(ListItemControllerSOSMenu)) as ListItemControllerSOSMenu;
            listItemController.InitItem(itemData);

            listItems.Add(listItemController);
        }

        // Layout is deferred so the tables measure rows only after the rows have filled in their
        // labels.
        StartCoroutine(UpdateLayoutInAFrame());
    }

    private IEnumerator UpdateLayoutInAFrame()
    {
        yield return null; // wait for another frame so that items have some initial values set
        yield return null; // wait for another frame so that items have some initial values set

        // The inner table is repositioned first so the outer table lays out against the inner
        // table's new size.
        listItemsContainerTable.Reposition();
        outerTable.Reposition();
    }

    private void Start()
    {
        // Forwards to the base Start so the shared menu setup still runs.
        base.Start();
    }

    private void ClearExistingListItems()
    {
        if (listItems != null)
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                // Destroys the whole row object, not only its controller component.
                Destroy(listItems[i].gameObject);
            }

            listItems = null;
        }
    }

    /// <summary>
    /// Order on every opening: base Show, rebuild rows, one-time button wiring, register as current
    /// page, show the panel, then make sure GPS is receiving.
    /// </summary>
    public override void Show()
    {
        base.Show();

        InitListItems();

        if (isFirstShowingEver)
        {
            if (buttonCloseMenu)
            {
                buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
            }

            if (buttonBackToPreviousMenu)
            {
                buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
            }

            isFirstShowingEver = false;
        }

        UIMainController.instance.SetCurrentPage(this);
        MainMenuPanelGO.SetActive(true);

        // Start gps if it's not already enabled (whether it's enabled or not, we don't want to influence the user settings)
        if (!Terrascope.Instance.GpsDevice.IsRunning)
        {
            // GPS is started here so the location label can fill in; Hide does not stop it again.
            Terrascope.Instance.GpsDevice.StartReceiving();
        }
    }

    public override void Hide()
    {
        // Besides hiding the panel, this switches off myToggle when one is assigned, so the toggle
        // tied to this menu reads off.
        base.Hide();
        Debug.Log("Hide()");
        MainMenuPanelGO.SetActive(false);
        if (myToggle)
        {
            myToggle.value = false;
        }
    }

    /// <summary>
    /// Runs the root parent's Show and then its Hide, then hides this menu, so both end up closed.
    /// </summary>
    public void HideRootParent()
    {
        menuControllerRootParentMenu.Show();
        menuControllerRootParentMenu.Hide();
        Hide();
    }

    /// <summary>
    /// Returns to the root parent menu and closes this one.
    /// </summary>
    public void ShowRootParent()
    {
        menuControllerRootParentMenu.Show();
        Hide();
    }

    /// <summary>
    /// Lazy lookup by scene search; while no instance exists the search repeats on each access, a
    /// warning is logged and null is returned.
    /// </summary>
    public static MenuControllerSOSMenu instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof (MenuControllerSOSMenu)) as MenuControllerSOSMenu;
            }

            if (_instance == null)
            {
                Debug.Log("Warning: there should always be an instance of MenuControllerSOSMenu in the scene.");
            }

            return _instance;
        }
    }

    protected override void Update()
    {
        if (IsShowing())
        {
            WorldLocation location = Terrascope.Instance.GpsDevice.Location;
            // Shows the not-available text when the device is stopped or has no fix yet.
            if (!Terrascope.Instance.GpsDevice.IsRunning || location == null)
            {
                gpsLocationLabel.text = LocalizationUtils.MessageNotAvailable;
            }
            else
            {

                // Latitude and longitude are separated by two spaces.
                gpsLocationLabel.text = string.Format("{0}  {1}",
                    location.DisplayLatitude, location.DisplayLongitude);

                Vector3 modelLocation = location.ModelLocation;
                // The altitude line is appended only when the model-space x and z position lies
                // inside the surrounding terrain.
                if (TerrainFacade.Instance.IsInSurroundingTerrain(modelLocation.x, modelLocation.z))
                {
                    gpsLocationLabel.text += "\n" + LocalizationUtils.LabelAltitudeAbbr(location.DisplayAltitude);
                }
            }
        }
    }
}
