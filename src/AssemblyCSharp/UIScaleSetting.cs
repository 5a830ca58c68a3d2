/*
 * User interface size choice: default, medium or large.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public enum UIScaleSetting
    {
        Default,
        Medium,
        Large
    }
}
