/*
 * Manages one panel that starts hidden in Awake, is flipped by OnShowMyLocationToggled and is set
 * directly by Show and Hide, which do not call the base versions, plus a separate button object
 * shown or hidden by its own two methods.
 */
using UnityEngine;

public class MenuControllerShowMyLocation : MenuController
{
    public GameObject MainMenuButtonGO;

    private void Awake()
    {
        MainMenuPanelGO.SetActive(false);
    }

    void Start()
    {
    }

	public void OnShowMyLocationToggled()
    {
        MainMenuPanelGO.SetActive(!MainMenuPanelGO.activeSelf);
    }

    public override void Show()
    {
        MainMenuPanelGO.SetActive(true);
    }

    public override void Hide()
    {
        MainMenuPanelGO.SetActive(false);
    }

    public void SetButtonVisible()
    {
        MainMenuButtonGO.SetActive(true);
    }

    public void SetButtonHidden()
    {
        MainMenuButtonGO.SetActive(false);
    }
}
