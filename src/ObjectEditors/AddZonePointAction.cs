/*
 * Adds a point marker at the clicked ground position on a zone that already has a drawn boundary,
 * while N is held or the button is toggled. Marker size grows with distance from the camera.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
	public class AddZonePointAction : BaseEditorAction2<ZoneManagedObject, Vector3?>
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
				// Pressing N while the button is toggled clears the toggle and disables the action
				// for this call.
				if (Input.GetKey(KeyCode.N) && ButtonToggled)
				{
					ButtonToggled = false;
					return false;
				}
				return Input1 != null && !AnyObjectEditor.IsTemporaryZoneLine(Input1.Content.ModelPolygon);
			}
		}

		protected override bool MustExecute
		{
			get
			{
				return Input1 != null && Input2 != null && (Input.GetKey(KeyCode.N) || ButtonToggled);
			}
		}

		protected override void Execute()
		{
			ZoneManagedObject selectedObject = Input1;
			Vector3 position = (Vector3)Input2;
			// Example: a camera 200 units from the click gives a radius of 200 / 10 = 20.
			float radius = Vector3.Distance(Camera.main.transform.position, position) / kAddPointDistanceThreshold;
			selectedObject.AddPointMarker(position, radius);
		}
	}
}
