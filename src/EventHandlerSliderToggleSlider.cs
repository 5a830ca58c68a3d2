/*
 * Keeps an NGUI slider and toggle in step as a two-state switch: toggling animates the slider to 0
 * or 1, and releasing a drag snaps the toggle to whichever half the slider ended in, then animates
 * to that end. Each new tween cancels the previous one on this game object, so only one runs at a
 * time.
 */
using UnityEngine;

public class EventHandlerSliderToggleSlider : MonoBehaviour {

    public UIProgressBar mySlider;
    public UIToggle myToggle;

    // Call Once After Awake
    void Start()
    {
        // Set Slider to Toggle Value
        OnToggleValueChange();

        // Hook up Slider Events
        GameObject mySliderColliderGO;
        // Press events go to the background widget when it has a collider, otherwise to this
        // object.
        if( mySlider.backgroundWidget != null && mySlider.backgroundWidget.GetComponent<Collider>() != null )
        {
            mySliderColliderGO = mySlider.backgroundWidget.gameObject;
        }
        else
        {
            mySliderColliderGO = gameObject;
        }
        UIEventListener mySliderListener = UIEventListener.Get(mySliderColliderGO);
        mySliderListener.onPress += OnSliderRelease;

        // Hook up thumb Events as well
            if (mySlider.thumb)
            {
                if (mySlider.thumb.GetComponent<Collider>())
                {
                    // The thumb gets its own listener only when it is not the fill widget's
                    // transform.
                    if( mySlider.foregroundWidget == null || mySlider.thumb != mySlider.foregroundWidget.cachedTransform ) {
                        UIEventListener myFillListner = UIEventListener.Get( mySlider.thumb.gameObject );
                        myFillListner.onPress += OnSliderRelease;
                    }
                }
            }

        // Hook up Toggle Events
        myToggle.onChange.Add(new EventDelegate(this, "OnToggleValueChange"));
    }

    void OnSliderRelease(GameObject go, bool isPressed)
    {
        // Kill tween
        LeanTween.cancel(gameObject);

        // Update Toggle
        if (!isPressed)
        {
            // Strictly above half means on, so exactly 0.5 snaps off; e.g. 0.62 sets the toggle on
            // and tweens from 0.62 to 1.
            bool sliderInFrontOfCenter = false;
            if (mySlider.value > 0.5f)
            {
                sliderInFrontOfCenter = true;
            }
            else
            {
                sliderInFrontOfCenter = false;
            }
            myToggle.value = sliderInFrontOfCenter;

            OnToggleValueChange();
        }
    }

    public void OnToggleValueChange()
    {
        // Kill Previous Anim Attempts
        LeanTween.cancel(gameObject);

        // Animate Slider 
        float targetSliderValue = 1f;
        if (myToggle.value)
        {
            targetSliderValue = 1f;
        }
        else
        {
            targetSliderValue = 0f;
        }
        // Eases from the current value, so a release at 0.3 with the toggle off glides from 0.3 to
        // 0 over 0.35 seconds.
        LeanTween.value(gameObject, OnSliderAnimUpdate, mySlider.value, targetSliderValue, 0.35f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(OnSliderAnimCompleted);
    }

    void OnSliderAnimUpdate(float newVal)
    {
        mySlider.value = newVal;
    }

    void OnSliderAnimCompleted()
    {

    }
}
