/*
 * Turns its object off disableTime seconds after each time it is enabled.
 */
using UnityEngine;

//Disable the object after some time
public class DisableObjectTimer : MonoBehaviour {

	public float disableTime;
	private float nextTime;

	void OnEnable()
	{
		// Enabled at time 10 with disableTime 2, the object turns off on the first frame after 12.
		nextTime = Time.time + disableTime;
	}

	void DisableObject()
	{
		// A value of 0 marks that no disable is pending.
		nextTime = 0;
		gameObject.SetActive(false);
	}

	void Update () {
		if (nextTime != 0 && nextTime < Time.time)
		{
			DisableObject();
		}
	}
}
