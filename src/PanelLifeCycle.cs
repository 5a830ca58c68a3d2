/*
 * Hides its panel after lifespan seconds of being active by playing its tween group 1 tweens and
 * deactivating when they finish. The timer is then reset for the next time the panel is shown.
 */
using UnityEngine;

public class PanelLifeCycle : MonoBehaviour
{
	public float lifespan = 2000f;
	
	private float timeToLive;
	
	public bool animating;
	
	// Use this for initialization
	void Start ()
	{
		timeToLive = lifespan;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (gameObject.activeSelf)
		{
			timeToLive -= Time.deltaTime;
		
			// animating keeps the closing tweens from being restarted every frame while they run.
			if (timeToLive < 0 && !animating)
			{
				UITweener[] uiTweeners = gameObject.GetComponents<UITweener>();
			
				foreach (UITweener t in uiTweeners)
				{
					if (t.tweenGroup == 1) // group 1 = close panel
					{
						t.eventReceiver = gameObject;
						t.callWhenFinished = "DeactivatePanel";
						animating = true;
						t.Play(true);
					}
				}
			}
		}
	}
	
	void DeactivatePanel ()
	{
		animating = false;
		gameObject.SetActive(false);
		timeToLive = lifespan;
	}
}
