/*
 * Places a new point marker on a road object at a clicked ground position, sized by its distance
 * from the camera. It runs while N is held or its toggle button is on, and only once the road
 * already has lines.
 */
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{

    public class AddRoadPointAction : BaseEditorAction2<RoadManagedObject, Vector3?>
    {
        private const float kAddPointDistanceThreshold = 10f;

        public override string Text
        {
            get
            {
                return "New point (N)";
            }
        }
        public override bool UseButtonToggle
        {
            get
            {
                return true;
            }
        }
        protected override bool CanExecute
        {
            get
            {
                // Holding N while the button is toggled on turns the toggle off and blocks this
                // frame.
                if (Input.GetKey(KeyCode.N) && ButtonToggled == true)
                {
                    ButtonToggled = false;
                    return false;
                }
                return Input1 != null && Input1.Content.Lines.Any();
            }
        }
        protected override bool MustExecute
        {
            get
            {
                return Input1 != null && Input2 != null ? Input.GetKey(KeyCode.N) || ButtonToggled == true : false;
            }
        }

        protected override void Execute()
        {
            var house = Input1;
            var position = Input2.Value;
            // Marker size grows with camera distance: a position 200 units from the camera gives
            // 200 / 10 = 20.
            var distance = Vector3.Distance(Camera.main.transform.position, position) / kAddPointDistanceThreshold;

            house.AddPointMarker(position, distance);
        }
    }
}
