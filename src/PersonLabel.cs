/*
 * Keeps a name label pinned above a person's world position on screen. LateUpdate compares the
 * camera rig's position and rotation, and the screen size, with stored copies, and repositions the
 * label only when one of them changed. UpdatePosition sets a new world target and repositions at
 * once. Initialise must run before Start, because positioning reads the person and the label that
 * Initialise sets.
 */
using UnityEngine;
using AssemblyCSharp;

public class PersonLabel : MonoBehaviour
{
	
	private Vector3 target;
	private	Vector2 screenTarget;
	private float verticalOffset = 48f;
	
	private UILabel label;
	public UILabel labelFG;
	public UILabel labelBG1;
	public UILabel labelBG2;
	
	private Person person;
	
	public float updateInterval = 0.1f;
	
	private bool camIsDirty = false;
	private Vector3 storedCamRigPosition;
	private Quaternion storedCamRigRotation;
	public Transform CamRigTransform;
	
	private float storedScreenWidth;
	private float storedScreenHeight;
	
	// Use this for initialization
	void Start ()
	{
		// Falls back to the object named CameraRig when none is assigned in the inspector.
		if (!CamRigTransform) {
			GameObject GO = GameObject.Find ("CameraRig");
			CamRigTransform = GO.transform;
		}
		transform.localScale = new Vector3 (1f, 1f, 1f);
		// Scales the 48-unit offset once by the display scale factor, giving 96 at factor 2.
		verticalOffset *= Terrascope.Instance.DisplayManager.ScaleFactor;
		PositionLabel ();
	}
	
	void LateUpdate ()
	{		
		if (CamRigTransform.position != storedCamRigPosition || CamRigTransform.rotation != storedCamRigRotation) {
			storedCamRigPosition = CamRigTransform.position;
			storedCamRigRotation = CamRigTransform.rotation;
			camIsDirty = true;
		}
		
		if (storedScreenWidth != Screen.width || storedScreenHeight != Screen.height) {
			camIsDirty = true;
			storedScreenWidth = Screen.width;
			storedScreenHeight = Screen.height;
		}
		
		if (camIsDirty) {
			PositionLabel ();
			camIsDirty = false;
		}
	}
	
	public void Initialise (Person person)
	{
		this.person = person;
		
		label = transform.GetComponent<UILabel>();
		label.text = person.Name;
		label.font = Terrascope.Instance.DisplayManager.TextTiny;
		
		labelFG.text = labelBG2.text = labelBG1.text = person.Name;
	}
	
	public void UpdatePosition (Vector3 targetPosition)
	{
		target = targetPosition;
		PositionLabel ();
	}
	
	public void Activate (bool on)
	{
		gameObject.SetActive (on);
	}
	
	
	
	void PositionLabel ()
	{		
		// A hidden person keeps an active label with empty text in all four labels, so it still
		// follows the camera.
		if (person.IsVisible) {
			label.text = person.Name;
			labelFG.text = labelBG2.text = labelBG1.text = person.Name;
		}
		else{
			label.text = string.Empty;
			labelFG.text = labelBG2.text = labelBG1.text = string.Empty;
		}
		DoPositioning();
	}
	
	void DoPositioning(){
		Vector3 screenPoint = Camera.main.WorldToScreenPoint (target);
		
		// Shifts the screen point so the screen centre becomes the origin. On a 1920 by 1080
		// screen, point (960, 540) maps to (0, 0) before the offset lifts it.
		Vector3 posScreen = new Vector3 (screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 1f);
		posScreen.y += verticalOffset;
		
		transform.localPosition = posScreen;
		transform.localScale = new Vector3(PlatformSettings.instance.MapLabelScale,PlatformSettings.instance.MapLabelScale,1f);
	}
	
}
