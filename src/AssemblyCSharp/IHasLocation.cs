/*
 * Editable object whose position is a readable and writable Vector3.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public interface IHasLocation : IEditableObject
    {
        Vector3 Location { get; set; }
    }
}
