/*
 * Once the component starts, it either shows the first login page or, for a user who is already
 * logged in with no logout pending, completes that login directly.
 */
using System.Collections;
using UnityEngine;

public class FPLoginUIController : MonoBehaviourSingleton<FPLoginUIController> {

	// Inspector settings
	public MenuControllerBase firstPage;

	// Monobehaviour

	void Start() {
		StartCoroutine(OpenInitialPage());
	}

	// Interface

	public IEnumerator OpenInitialPage() {
        if (! FPUserManager.Instance.IsLoggedIn() || UserSettings.LogoutScheduled) {

            // This holds only when a scheduled logout led here, and the coroutine waits for the
            // logout to finish before it shows the welcome background.
            if (FPUserManager.Instance.IsLoggedIn()) {
                var success = new CoroutineResult<bool>();
                yield return StartCoroutine(FPUserManager.Instance.Logout(success));
            }

            MonoBehaviourSingleton<BackgroundController>.Instance.ShowWithText(LocalizationUtils.MessageWelcome, string.Empty);

            PageSwitcher.instance.OpenPage(firstPage, true);
            // The flag is cleared after the page opens, so a scheduled logout is acted on once.
            UserSettings.LogoutScheduled = false;
            yield break;
		}
		else {
			MenuControllerStartupUserSignIn.CompleteLogin(true);
		}
	}
}
