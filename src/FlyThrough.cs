using UnityEngine;

public class FlyThrough : MonoBehaviour {
	
	public float lookSpeed = 15; //Set this to account for sensitivty
	public float moveSpeed = 15; //Set this to account for sensitivty			
	public float rotationX = 0;
	public float rotationY = 0;
	
	
	Rect sliderBox;
	
	#region Singleton Stuff
	
	/// <summary>
	/// Lazily found in the scene on first access; when none exists the warning is printed and null
	/// is returned, and the search repeats on the next access.
	/// </summary>
	protected static FlyThrough _instance;
    public static FlyThrough Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(FlyThrough)) as FlyThrough;
                if (_instance == null) {
                    print("Warning: there should always be an instance of ModelDataManager in the scene.");
                }
            }
            return _instance;
        }
    }
	
	
	#endregion
	
	// Use this for initialization
	public void Setup () {
		// Reads the slider touch area from the UI controller, so that controller must exist when
		// Setup is called.
		sliderBox = UIController.Instance.SliderBoxTouchBox;
	}
	
}
