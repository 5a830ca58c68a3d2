using AssemblyCSharp;

public static class FMDownloadDataUIController
{
	/// <summary>
	/// Warns, in the center popup, when the device is too weak for the maps; supportsiPhone4S
	/// counts that older phone as supported.
	/// </summary>
	public static void ShowUnsupportedDeviceWarning(bool supportsiPhone4S)
	{
		if (ApplicationController.instance.IsUnsupportedDevice(supportsiPhone4S))
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LabelUnsupportedDevice, LocalizationUtils.MessageUnsupportedDevice);
		}
	}
}
