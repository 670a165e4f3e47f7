/*
 * Pushes every body inside the trigger along this object's negative up axis with a fixed impulse
 * on each physics step.
 */
using UnityEngine;

public class VectorForce : MonoBehaviour {

	public float forceFactor = 4f;
	
	void OnTriggerStay2D(Collider2D other) {
		if (other.rigidbody2D != null) {
			// The 3D up vector becomes 2D here, so only its x and y parts set the direction.
			Vector2 force = -this.transform.up;
			other.rigidbody2D.AddForce(force.normalized * forceFactor, ForceMode2D.Impulse);
		}
	}
}
