/*
 * Drags a single located object with the mouse, keeping the screen-space gap between the cursor
 * and the object fixed so the object does not jump under the cursor. A drag starts on StartEdit,
 * or when the already selected object is clicked again. Each Update then maps cursor plus offset
 * back onto the model until the left button is released.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class DragPointMode : EditorMode<IHasLocation>, IEditorModeClick<IHasLocation>, IEditorModeUpdate<IHasLocation>
    {
        private Vector3 screenOffset;
        private bool drag = false;

        public override void StartEdit(IHasLocation hasLocation)
        {
            SetOffset(hasLocation);
            drag = true;
        }

        public override void EndEdit(IHasLocation hasLocation, bool saveChanges)
        {
        }

        public virtual void Click(IHasLocation selectedObject, Vector3 groundPosition, bool sameObjectSelected)
        {
            if (sameObjectSelected)
            {
                SetOffset(selectedObject);
                drag = true;
            }
        }

        public void Update(IHasLocation hasLocation)
        {
            if (!drag)
            {
                return;
            }

            // On mouse-up the drag ends, but the position for this frame is still applied.
            if (Input.GetMouseButtonUp(0))
            {
                drag = false;
            }

            var newScreenPosition = Input.mousePosition + screenOffset;
            Vector3 newModelPosition;
            // When the screen point misses the model, the location is left unchanged for that
            // frame.
            if (CoordinateGeometry.ScreenToModel(newScreenPosition, true, out newModelPosition))
            {
                hasLocation.Location = newModelPosition;
            }
        }

        private void SetOffset(IHasLocation hasLocation)
        {
            var screenPosition = CoordinateGeometry.ModelToScreen(hasLocation.Location);
            // For example, an object drawn at screen (400,300) with the cursor at (390,310) gives
            // an offset of (10,-10).
            screenOffset = screenPosition - Input.mousePosition;
        }
    }
}
