/*
 * Gives each MonoBehaviour subclass one static instance: Awake registers the first one and logs
 * any later duplicate, Instance falls back to a scene search, and OnDestroy clears the slot.
 */
using UnityEngine;

public class MonoBehaviourSingleton<SelfType> : MonoBehaviour
	where SelfType : MonoBehaviourSingleton<SelfType>
{
	protected static SelfType s_instance;

	public static bool HasInstance
	{
		get { return s_instance != null; }
	}

	public static SelfType Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<SelfType>();
				if (!s_instance)
				{
					Debug.LogError("Instance of " + typeof(SelfType).Name + " does not exist");
				}
			}
			return s_instance;
		}
	}

	protected virtual void Awake()
	{
		if (s_instance != null)
		{
			Debug.LogError(
				"Instance of " + typeof(SelfType).Name + " already exists as '" + s_instance.name + "'", this);
		}
		else
		{
			s_instance = this as SelfType;
		}
	}

	protected virtual void OnDestroy()
	{
		s_instance = null;
	}
}
