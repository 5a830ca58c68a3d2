/*
 * Moves the attached camera from touch input each frame: one finger pans, two fingers pinch to
 * move along the view axis, and three fingers turn it with the first finger's drag. Setup seeds
 * the angles and the slider area whose touches are ignored.
 */
using UnityEngine;

public class TouchCamera : MonoBehaviour
{
	public float lookSpeed;
	public float moveSpeed;
	private float rotationX = 0;
	private float rotationY = 0;
	
	
	Rect sliderBox;
			
	#region Singleton Stuff
	
	protected static TouchCamera _instance;
    public static TouchCamera Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(TouchCamera)) as TouchCamera;
                if (_instance == null) {
                    print("Warning: there should always be an instance of ModelDataManager in the scene.");
                }
            }
            return _instance;
        }
    }
	
	#endregion
			
	// Use this for initialization
	public void Setup (float xRot, float yRot, Rect sliderTouchBox) {
		// Yaw around up takes yRot, and pitch around Vector3.left takes -xRot, which equals pitch
		// xRot around the right axis, so an Euler pose (x, y) carries over.
		sliderBox = sliderTouchBox;
		rotationX = yRot;
		rotationY = -xRot;
	}
	
	void Update () {
		
		// Skips camera input while an IMGUI control holds the pointer.
		if (GUIUtility.hotControl != 0) {
			return;
		}
		
		if (Input.touchCount > 0) {

			// Only the first touch is tested, in raw touch pixels measured from the bottom-left.
			if (sliderBox.Contains (Input.GetTouch(0).position))
				return;


			if (Input.touchCount == 1) {
					
				Touch touchZero = Input.GetTouch(0);
				
				transform.position -= transform.right * moveSpeed * touchZero.deltaPosition.x;
							
				transform.position -= transform.up * moveSpeed * touchZero.deltaPosition.y;
			}
			else if (Input.touchCount == 2) {
				
				// Store both touches.
				Touch touchZero = Input.GetTouch(0);
				Touch touchOne = Input.GetTouch(1);
				
				// Find the position in the previous frame of each touch.
				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
				
				// Find the magnitude of the vector (the distance) between the touches in each frame.
				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
				
				// Find the difference in the distances between each frame.
				float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
				transform.position -= transform.forward * moveSpeed * deltaMagnitudeDiff;
			}
         	else if (Input.touchCount == 3) {
				
				Touch cam_touchZero = Input.GetTouch(0);

				rotationX += cam_touchZero.deltaPosition.x * lookSpeed;
                rotationY += cam_touchZero.deltaPosition.y * lookSpeed;
                // Pitch is clamped to ±90 degrees so the camera cannot turn over the top.
                rotationY = Mathf.Clamp (rotationY, -90, 90);
				Debug.Log ("X: " + rotationX + "\tY: " + rotationY);
				transform.localRotation = Quaternion.AngleAxis (rotationX, Vector3.up);
				transform.localRotation *= Quaternion.AngleAxis (rotationY, Vector3.left);
			}
		}
	}
}
