/*
 * Shows a number on a label that counts toward a new value over time. It can also spawn a floater
 * that shows the change. SetValue snaps to the value at once, UpdateValue sets a target and a
 * rate, and Update moves the shown value toward the target.
 */
using UnityEngine;

public class BattleLabel : MonoBehaviour {

	public UILabel label;

	//Floater when value changes
	public Floater floater;

	//Floater color
	public Color floaterColor;

	//Offset of floater
	public Vector3 floaterOffSet = new Vector3(1, 1, 0);

	//Next value to display
	float displayVal = 0;
	//Display val to current val over some time
	float currentVal = 0;
	//Rate to achieve the change
	float changeRate = 0;


	/// <summary>
	/// The setter writes the value truncated to an integer, so 12.8 shows as 12.
	/// </summary>
	float DisplayVal
	{
		get
		{
			return displayVal;
		}
		set
		{
			displayVal = value;

			if (label != null)
			{
				label.text = ((int)displayVal).ToString();
			}
		}
	}

	public void SetValue(float value)
	{
		currentVal = value;
		DisplayVal = value;
	}

	public void UpdateValue(float val, float overTime, bool playEffect = false)
	{
		//Instantiate Floater
		if (playEffect && floater != null && currentVal != val ){
			// The floater shows the signed change: going from 10 to 40 shows "30".
			GameObject floaterObj = (GameObject)Instantiate(floater.gameObject, transform.position + floaterOffSet, Quaternion.identity);
			Floater floaterScript = floaterObj.GetComponent<Floater>();
			floaterScript.SetValue((val - currentVal).ToString(), string.Empty, floaterColor);
		}

		currentVal = val;
		// The rate is measured from the value on screen now: shown 10, target 40 and overTime 2
		// give 15 per second. An overTime of 0 gives an infinite rate, and the clamp then lands on
		// the target in one frame.
		changeRate = (currentVal - displayVal) / overTime;

	}
		
	void Update()
	{
		if (currentVal != displayVal)
		{
			if (displayVal < currentVal)
			{
				// Clamping between the old value and the target stops overshoot on the last frame.
				DisplayVal = Mathf.Clamp(displayVal + changeRate * Time.deltaTime, displayVal, currentVal);
			}
			else
			{
				DisplayVal = Mathf.Clamp(displayVal + changeRate * Time.deltaTime, currentVal, displayVal);
			}
		}
	}

	void OnDestroy()
	{
		label = null;
		floater = null;
	}
}
