// Stand-in for the Unity engine: SendMouseEvents, the OnMouseDown, OnMouseUpAsButton and OnMouseOver messages to the collider under the mouse.
namespace UnityEngine
{
	/// <summary>
	/// Each frame before the scripts' Update, as Unity does: when mouse button 0 goes down, the object of the nearest
	/// collider that a ray from the main camera through the mouse position hits gets OnMouseDown; when the button is
	/// released over that same object, it gets OnMouseUpAsButton; the object under the mouse gets OnMouseOver every frame.
	/// </summary>
	internal static class SendMouseEvents
	{
		static GameObject s_Pressed;

		internal static void DoSendMouseEvents()
		{
			GameObject over = HitObject();
			if (Input.GetMouseButtonDown(0))
			{
				s_Pressed = over;
				if (s_Pressed != null) s_Pressed.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			}
			else if (Input.GetMouseButtonUp(0) && s_Pressed != null)
			{
				if (over == s_Pressed) s_Pressed.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
				s_Pressed = null;
			}
			if (over != null) over.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>The object of the nearest enabled collider on the ray through the mouse (its world bounds), or null.</summary>
		static GameObject HitObject()
		{
			Camera camera = Camera.main;
			if (camera == null) return null;
			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			GameObject hit = null;
			float nearest = float.PositiveInfinity;
			foreach (Collider c in Engine.LiveObjectsOfType(typeof(Collider), false))
			{
				float distance;
				if (c.enabled && c.bounds.IntersectRay(ray, out distance) && distance < nearest)
				{
					nearest = distance;
					hit = c.gameObject;
				}
			}
			return hit;
		}
	}
}
