using UnityEngine;

public class ScaleRelativeToCamera : MonoBehaviour {
	
	public Camera cam;
	public float objectScale = 1;
	public bool setDifferentScaleOnPhone;
	public float objectScalePhone = 1;
	
	Vector3 initialScale;
	Vector3 storedCamRigPosition;
	Quaternion storedCamRigRotation;
	
	Transform CamRigTransform;	// we want to watch for changes to the cam rig transform, so we can refresh it
	
	
	// Use this for initialization
	void Start () 
	{	
		if (setDifferentScaleOnPhone)
		{
			if (DisplayManager.instance.Device == DisplayManager.DeviceType.Phone){
				objectScale = objectScalePhone;
			}
		}
		
		// Captured once, before Update first overwrites localScale, so the scaling never
		// compounds.
		initialScale = transform.localScale;
		if (cam == null)
		{
			cam = Camera.main;
		}
		
		if(!CamRigTransform){ // for some reason calling this in Awake sometimes happens before the is a camera rig parent object
			CamRigTransform = cam.transform.parent;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(CamRigTransform.position != storedCamRigPosition || CamRigTransform.rotation != storedCamRigRotation)
		{
			storedCamRigPosition = CamRigTransform.position;
			storedCamRigRotation = CamRigTransform.rotation;
		}
		
		// replacing World Leveling override distnace in old version. just doing here now
		Plane plane = new Plane(this.cam.transform.forward, this.cam.transform.position);    // setup forward direction plane
		// The distance is negative behind the camera, which gives a negative scale.
		float distance = plane.GetDistanceToPoint(transform.position);
		if (Terrascope.Instance && Terrascope.Instance.DisplayManager)
		{
			// use this instead of Vector3.Distance so that we align along the camera's forward vector, not the line between camera and scale
			
			transform.localScale = initialScale * distance * objectScale * Terrascope.Instance.DisplayManager.GetDeviceObjectScalingFactor();
		}
	}
}
