/*
 * Sends one analytics call through TordeLorNative, either when the object is enabled or when it is
 * clicked, as set by trigger. The type setting picks between sending eventName with category, or
 * sending activity.
 */
using UnityEngine;

public class GoogleAnalyticsAction : MonoBehaviour
{
    public enum TriggerType
    {
        OnClick, OnEnable
    }

    public enum Type
    {
        Event, Activity
    }

    public TriggerType trigger;
    public Type type;

    [Header("Event")]
    public TordeLorNative.AnalyticsEvent eventName;
    /// <summary>
    /// Read only when type is Event.
    /// </summary>
    public TordeLorNative.AnalyticsCategory category;
    
    [Header("Activity")]
    public TordeLorNative.AnalyticsActivity activity;

    public void OnEnable()
    {
        if (trigger == TriggerType.OnEnable)
            DoAction();
    }

    public void OnClick()
    {
        if (trigger == TriggerType.OnClick)
            DoAction();
    }

    void DoAction()
    {
        if (type == Type.Event)
            TordeLorNative.GoogleAnalyticsEvent(eventName, category);
        else if (type == Type.Activity)
            TordeLorNative.GoogleAnalyticsActivity(activity);
    }
}
