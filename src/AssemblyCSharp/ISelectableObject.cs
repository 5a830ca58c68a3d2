using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// For anything on the map clickable by the user.
    /// </summary>
    public interface ISelectableObject : IEditableObject
    {
        float Distance { get; }

        IPopUp GetPopUp();

        /// <summary>
        /// alsoCheckId defaults to false, so plain calls skip any Id check.
        /// </summary>
        bool IsDataValid(bool alsoCheckId = false);
    }
}
