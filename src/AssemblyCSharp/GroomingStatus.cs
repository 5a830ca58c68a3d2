/*
 * How regularly grooming happens; separate from LiveStatusUtils.GroomingStatus.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public enum GroomingStatus
    {
        Usually,
        Sometimes,
        Never
    }
}
