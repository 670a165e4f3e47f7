using UnityEngine;

public class Boat : MonoBehaviour {
	// Use this for initialization
	void Start () {
		originalPos_ = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		
		// y bobs ±0.5 around the starting height with a period of 2π/waveSpeed, about 6.28 s at
		// 1.0. x and z are kept so other movement isn't overwritten.
		transform.position = (new Vector3(transform.position.x, originalPos_.y + (0.5f) * Mathf.Sin((Time.time) * waveSpeed),transform.position.z));
		// Rolls ±3 degrees about z, 1.5 radians ahead of the bob.
		transform.localEulerAngles = (new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y,(3.0f)* Mathf.Sin(Time.time * waveSpeed + 1.5f)));
	}

	Vector3 originalPos_;
	float waveSpeed = 1.0f;
}
