/*
 * A toggle action that places a new point marker on a network object at a clicked ground position,
 * while N is held or its button is toggled on. The pick threshold passed to AddPointMarker grows
 * with the distance from the camera.
 */
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class AddNetworkLinePointAction : BaseEditorAction2<NetworkManagedObject, Vector3?>
    {
        private const float kAddPointDistanceThreshold = 10f;

        public override string Text { get { return "New point (N)"; } }
        public override bool UseButtonToggle { get { return true; } }
        protected override bool CanExecute
        {
            get
            {
                // Pressing N while the button is toggled switches the toggle off and blocks the
                // action for that frame.
                if (Input.GetKey(KeyCode.N) && ButtonToggled)
                {
                    ButtonToggled = false;
                    return false;
                }
                // Available only when the object has lines, and they are not just the single
                // temporary line that an empty object is given.
                return Input1 != null && Input1.Lines.Any() && (Input1.Lines.Count() > 1 || !AnyObjectEditor.IsTemporaryLine(Input1.Lines.First()));
            }
        }
        /// <summary>
        /// Needs a position, which only Click supplies; the null position passed from Update never
        /// makes the action execute.
        /// </summary>
        protected override bool MustExecute { get { return Input1 != null && Input2.HasValue && (Input.GetKey(KeyCode.N) || ButtonToggled); } }
        protected override void Execute()
        {
            var nmo = Input1;
            Vector3 pos = Input2.Value;

            var distanceFromCamera = Vector3.Distance(Camera.main.transform.position, pos);
            // For example, a point 200 units from the camera gives a threshold of 200 / 10 = 20.
            var markerThreshold = distanceFromCamera / kAddPointDistanceThreshold;

            nmo.AddPointMarker(pos, markerThreshold);
        }
    }
}
