using UnityEngine;
using AssemblyCSharp;
using System;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
    /// <summary>
    /// Lift content.
    /// </summary>
    [Serializable]
    public class LiftContent : DalvolixContent
    {
        public LiftContent()
        {
        }

        /// <summary>
        /// Gets or sets the type of the lift.
        /// </summary>
        /// <value>The type of the lift.</value>
        public LiftType LiftType { get; set; }

        /// <summary>
        /// Gets or sets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        public int? Capacity { get; set; }

        public int? UpliftCapacity { get; set; }

        /// <summary>
        /// Gets or sets the date opened.
        /// </summary>
        /// <value>The date opened.</value>
        public string DateOpened { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public string Duration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AssemblyCSharp.LiftContent"/> is open.
        /// </summary>
        /// <value><c>true</c> if is open; otherwise, <c>false</c>.</value>
        public bool? IsOpen { get; set; }

        /// <summary>
        /// Convenience property to return default uninitialised value
        /// </summary>
        /// <value><c>true</c> if this instance is opened; otherwise, <c>false</c>.</value>
        public bool IsOpened
        {
            // A lift with no open state set counts as open.
            get { return (!IsOpen.HasValue) ? true : IsOpen.Value; }
        }

        public bool UseCapacity
        {
            // A missing, zero or negative capacity means capacity is not used.
            get { return (Capacity.HasValue && Capacity > 0); }
        }
    }
}
