/*
 * Live operating and grooming states, both with Planned and Unknown, plus delegates that show live
 * status for a content id and line, or hide it by id.
 */
using UnityEngine;

namespace LiveStatusUtils
{
    public enum LiveStatus
    {
        Closed,
        NonOperational,
        Open,
        Planned,
        Unknown
    }

    public enum GroomingStatus
    {
        NotGroomed,
        Groomed,
        PartiallyGroomed,
        Planned,
        Unknown
    }

    public delegate void ShowLiveStatusDelegate(string contentId_, AssemblyCSharp.Line line_);
    public delegate void HideLiveStatusDelegate(string contentId_);
}
