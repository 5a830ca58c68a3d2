/*
 * Adjust SDK environment: sandbox for testing, production for live use.
 */
using UnityEngine;

namespace com.adjust.sdk {
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }
}
