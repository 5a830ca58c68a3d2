/*
 * Places a located object by clicking elsewhere on the map, and restores the location saved at
 * StartEdit if editing ends without saving.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class SetPositionPointMode : EditorMode<IHasLocation>, IEditorModeClick<IHasLocation>
    {
        private Vector3 startLocation;

        public override void StartEdit(IHasLocation hasLocation)
        {
            startLocation = hasLocation.Location;
        }

        public override void EndEdit(IHasLocation hasLocation, bool saveChanges)
        {
            if (!saveChanges)
            {
                hasLocation.Location = startLocation;
            }
        }

        public virtual void Click(IHasLocation hasLocation, Vector3 groundPosition, bool sameObjectSelected)
        {
            // A click on the object itself is ignored, so only a click elsewhere moves it to that
            // ground position.
            if (!sameObjectSelected)
            {
                hasLocation.Location = groundPosition;
            }
        }
    }
}
