/*
 * Shakes this object's rotation in a coroutine. The shake starts at intensity and loses decay each
 * frame, and at the end the target's rotation captured in Start is restored.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : MonoBehaviour{
	
	public float intensity = 0.01f;
	public float decay = 0.0006f;
	
	private Quaternion originalRotation;
	private float currentIntensity;
	public GameObject target;
	
	void Start()
	{
		originalRotation = target.transform.rotation;
	}
	
	// Call this function to shake camera
	public void Shake()
	{
		currentIntensity = intensity;
		
		StartCoroutine(ShakeRoutine());
	}
	
	IEnumerator ShakeRoutine()
	{
		while(currentIntensity > 0)
		{
			// Each raw quaternion component is offset by a random amount within ±currentIntensity.
			transform.rotation = new Quaternion(	originalRotation.x + Random.Range(-currentIntensity, currentIntensity),
			                                    	originalRotation.y + Random.Range(-currentIntensity, currentIntensity),
			                                    	originalRotation.z + Random.Range(-currentIntensity, currentIntensity),
			                                    	originalRotation.w + Random.Range(-currentIntensity, currentIntensity));
			// Decay is taken per frame, not per second: 0.01 minus 0.0006 a frame lasts about 17
			// frames. Calling Shake during a shake starts a second loop, and both loops subtract
			// from the same value.
			currentIntensity -= decay;

			yield return 0;
		}
		target.transform.rotation = originalRotation;
	}
}
