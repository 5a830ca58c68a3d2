/*
 * Shows an upgrade button to users without premium and hides itself for premium users; tapping it
 * opens the premium purchase dialog.
 */
using UnityEngine;

public class ButtonUpgradePremium : MonoBehaviour 
{
	public UILabel labelTitle;
	public UIToggle toggleButton;
	public UISprite spriteIconUpgrade;
	public UISprite spriteIconDownload;
	
	void OnEnable()
	{
        gameObject.SetActive(true);

		if(!FPUserManager.Instance.CurrentUser.HasPremium)
		{
			labelTitle.text = LocalizationUtils.MessageUpgradePremium;
			spriteIconUpgrade.gameObject.SetActive(true);
			spriteIconDownload.gameObject.SetActive(false);
			// Replaces the onChange list instead of adding to it, so repeated enables leave
			// exactly one handler.
			toggleButton.onChange = new System.Collections.Generic.List<EventDelegate>();
			toggleButton.onChange.Add(new EventDelegate(ActionOpenUpgradePage));
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	void ActionOpenUpgradePage()
	{		
		if(UIToggle.current.value == true)
		{
		    MenuControllerBuyPremiumDialog.instance.Show();
		}
		
		// Resets the toggle so it behaves like a button. The change event this triggers sees false
		// and opens nothing.
		UIToggle.current.value = false;
	}
}
