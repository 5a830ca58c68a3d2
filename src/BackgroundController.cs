/*
 * Shows and hides a full-screen background with two lines of text, and keeps its textures scaled
 * so they cover the screen. Awake shows it with empty text, and Show activates the panel and
 * rescales at once. While the panel is active, Update compares the screen size, the UI root's
 * manual height and each texture's position with the values stored after the last rescale. It
 * rescales when any of them differs.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviourSingleton<BackgroundController>
{
    public GameObject mainPanelGO; //!< internal gameObject used to toggle background on and off
	public UIWidget screenSize; //!< the screen size the image scaling is based on
	public Transform[] backgroundTextures;	//!< background UITextures are treated differently compared to normal UITexture. They fill the screen like a wallpaper. //UITexture
    /// <summary>
    /// The positions of backgroundTextures at the last rescale, index for index. Awake sizes this
    /// array to match backgroundTextures.
    /// </summary>
    Vector3[] backgroundPositions;
    public UILabel labelLine1;
    public UILabel labelLine2;

	protected override void Awake()
	{	
		base.Awake();
        backgroundPositions = new Vector3[backgroundTextures.Length];
        ShowWithText(string.Empty, string.Empty);
    }

    public void Show()
    {
        mainPanelGO.SetActive(true);
        OnScreenResize();
    }

    public void ShowWithText(string paramTextLine1, string paramTextLine2 = "")
    {
        labelLine1.text = paramTextLine1;
        labelLine2.text = paramTextLine2;
        Show();
    }

    public void Hide()
    {
        mainPanelGO.SetActive(false);
    }

    float storedScreenWidth;
    float storedScreenHeight;
    int uiRootHeight;

    private void Update()
    {
        if(!mainPanelGO.activeSelf)
        {
            return;
        }

        bool atLeastOneChange = Screen.width != storedScreenWidth || this.storedScreenHeight != Screen.height || screenSize.root.manualHeight != uiRootHeight;
        
        if (!atLeastOneChange)
        {
            for (int i = 0; i < backgroundTextures.Length; i++)
            {
                if (backgroundPositions[i] != backgroundTextures[i].position)
                {
                    atLeastOneChange = true;
                    break;
                }
            }
        }

        if (atLeastOneChange)
        {
            OnScreenResize();
            storedScreenWidth = Screen.width;
            storedScreenHeight = Screen.height;

            uiRootHeight = screenSize.root.manualHeight;
            for (int i = 0; i < backgroundTextures.Length; i++)
            {
                backgroundPositions[i] = backgroundTextures[i].position;
            }
        }
    }

    /*! \brief scales the background textures to be bigger than the screen */
    public void OnScreenResize()
    {
        // The text lines are fully visible in landscape and on devices other than phones. On
        // phones in portrait they are given nearly zero alpha instead of being deactivated.
        if (Screen.width > Screen.height || DisplayManager.instance.Device != DisplayManager.DeviceType.Phone)
        {
            labelLine2.alpha = labelLine1.alpha = 1;
        }
        else
        {
            labelLine2.alpha = labelLine1.alpha = 0.001f;
        }

        if(backgroundTextures.Length == 0)
        {
            Debug.LogError("There should be at least one splashBgTexture", this);
        }

		foreach(Transform splashBgTexture in backgroundTextures)
		{
            //reset scale
			splashBgTexture.localScale = Vector3.one;
			// Measures the texture at scale 1 in its own space, and the screenSize widget in that
			// same space.
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(splashBgTexture);
			Bounds screenBounds = NGUIMath.CalculateRelativeWidgetBounds(splashBgTexture, screenSize.transform, true);

            // Takes the ratio of screen extent to texture extent for each side, and the largest
            // wins, so the texture covers the screen on every side. For example, if the screen
            // reaches x = -600 where the texture reaches -400, the ratio is 1.5, and the 5% buffer
            // makes the scale 1.575.
            float scale  = CalculateScale(screenBounds.min.x, bounds.min.x);
			scale = Mathf.Max( scale, CalculateScale(screenBounds.min.y, bounds.min.y));
			scale = Mathf.Max( scale, CalculateScale(screenBounds.max.x, bounds.max.x));
			scale = Mathf.Max( scale, CalculateScale(screenBounds.max.y, bounds.max.y));
            const float SCALE_BUFFER = 1.05f;
            scale *= SCALE_BUFFER;
            splashBgTexture.localScale = Vector3.one * scale;
		}
	}
	
	private static float CalculateScale(float v1, float v2)
	{
		return v1 / v2;
	}
}
