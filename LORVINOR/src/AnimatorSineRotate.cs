using UnityEngine;

//Rotates an object in sin path
public class AnimatorSineRotate : MonoBehaviour {

	public float amplitudeRotateX;
	public float frequencyRotateX;

	public float amplitudeRotateY;
	public float frequencyRotateY;

	public float amplitudeRotateZ;
	public float frequencyRotateZ;


	/// <summary>
	/// Seconds since Start; it feeds the phase of each oscillation.
	/// </summary>
	float index = 0;
	Quaternion startRotate;

	float rotateX = 0;
	float rotateY = 0;
	float rotateZ = 0;

	// Use this for initialization
	public void Start () {
		startRotate = transform.localRotation;
	}
	
	// Update is called once per frame
	public void Update () {
		index += Time.deltaTime;
				
		// Axes with zero amplitude keep their last value, which stays 0 since it is never set.
		if (amplitudeRotateX != 0)
		{
			rotateX = amplitudeRotateX * Mathf.Cos(frequencyRotateX * index);
		}

		if (amplitudeRotateY != 0)
		{
			rotateY = amplitudeRotateY * Mathf.Sin(frequencyRotateY * index);
		}
		
		if (amplitudeRotateZ != 0)
		{
			rotateZ = amplitudeRotateZ * Mathf.Cos(frequencyRotateZ * index);
		}
		
		// The start Euler angles are used here as the base for the degree offsets.
		Vector3 startEuler = startRotate.eulerAngles;
		transform.localRotation = Quaternion.Euler(startEuler.x + rotateX, startEuler.y + rotateY, startEuler.z + rotateZ);	
	}

}
