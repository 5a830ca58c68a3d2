/*
 * Overrides nothing, so every setting keeps its FMDynamicInfo base behavior.
 */
using UnityEngine;
using AssemblyCSharp;

public class SkiDynamicInfo : FMDynamicInfo
{
}
