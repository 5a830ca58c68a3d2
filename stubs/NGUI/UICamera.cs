// Stand-in for NGUI: UICamera, the UI's event state (current touch, hovered and selected objects, fall-through target).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>One finger or the mouse: where it is and what it is on.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public float clickTime = 0f;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;

		public bool isOverUI { get { return current != null && current != fallThrough; } }
	}

	public enum EventType
	{
		World_3D,
		UI_3D,
		World_2D,
		UI_2D,
	}

	public static List<UICamera> list = new List<UICamera>();

	/// <summary>Receives the events that hit no UI object.</summary>
	public static GameObject fallThrough;
	public static GameObject genericEventHandler;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static Camera currentCamera = null;
	public static int currentTouchID = -100;
	public static MouseOrTouch currentTouch = null;
	public static bool inputHasFocus = false;
	public static GameObject hoveredObject;
	public static bool isDragging = false;

	static GameObject mSelected;

	public EventType eventType = EventType.UI_3D;
	public bool useMouse = true;
	public bool useTouch = true;
	public bool useKeyboard = true;
	public float dragThreshold = 4f;

	public static UICamera eventHandler { get { return list.Count > 0 ? list[0] : null; } }

	public static Camera mainCamera { get { UICamera h = eventHandler; return h != null ? h.GetComponent<Camera>() : null; } }

	/// <summary>Number of touches that are pressed.</summary>
	public static int touchCount { get { return currentTouch != null && currentTouch.pressed != null ? 1 : 0; } }

	/// <summary>True when the current touch (or the hovered object) is a UI object rather than the fall-through.</summary>
	public static bool isOverUI
	{
		get
		{
			if (currentTouch != null) return currentTouch.isOverUI;
			return hoveredObject != null && hoveredObject != fallThrough;
		}
	}

	public static bool IsOverUI { get { return isOverUI; } }

	/// <summary>Changing the selection sends OnSelect(false) to the old object and OnSelect(true) to the new one.</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) Notify(mSelected, "OnSelect", false);
			mSelected = value;
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	/// <summary>Sends the event to the object (and to the generic handler), as NGUI's input does.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName);
		else go.SendMessage(funcName, obj);
		if (genericEventHandler != null && genericEventHandler != go)
		{
			if (obj == null) genericEventHandler.SendMessage(funcName);
			else genericEventHandler.SendMessage(funcName, obj);
		}
	}

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
}
