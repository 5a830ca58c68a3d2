/*
 * On disable, copies the configured start delay and duration into the assigned TweenAlpha, doing
 * nothing when none is assigned.
 */
using UnityEngine;

public class SetTweenAlphaSettingsOnDisable : MonoBehaviour {

    public TweenAlpha targetTweenAlpha;
    public float targetStartDelay = 0.0f;
    public float targetDuration = 1.0f;

    public void OnDisable()
    {
        if (targetTweenAlpha)
        {
            targetTweenAlpha.duration = targetDuration;
            targetTweenAlpha.delay = targetStartDelay;
        }
    }
}
