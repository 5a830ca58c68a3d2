/*
 * Toggles GPS test mode in non-production builds, keeping Terrascope, the saved user settings and
 * the button's colors in step. Start restores the saved state, and each click flips it.
 */
using UnityEngine;

public class GPSTestModeButton : MonoBehaviour {

	private UIButton button;
	private bool isActive = false;

	// Use this for initialization
	void Awake () {
        if (CurrentApplicationInfo.IsProduction())
            Destroy(gameObject);
	}
	void Start()
	{
		button = GetComponent<UIButton>();
        ToggleGPS(UserSettings.TestModeEnabled);
	}

    void OnClick()
    {
        ToggleGPS(!isActive);
    }

    void ToggleGPS(bool newState)
    {
        Terrascope.Instance.TestMode = newState;

        UserSettings.TestModeEnabled = newState;
        // Turning test mode off also records that the user switched GPS off.
        UserSettings.userToggledOffGPS = !newState;

        if (newState)
        {
            Terrascope.Instance.GpsDevice.StartReceiving();
        }
        else
        {
            UserSettings.GPSBroadcastingOff = true;
            UserSettings.LocationBroadcastingEnabled = false;
            UserSettings.GPSNotificationOff = true;
            Terrascope.Instance.GpsDevice.StopReceiving();
        }

        // Red means on and grey means off. All three states get the same color, so hover and press
        // don't change it.
        if (button != null)
            button.defaultColor = 
                button.hover = 
                button.pressed = newState ? Color.red : new Color(0.5f, 0.5f, 0.5f, 1);

        isActive = newState;
    }
}
