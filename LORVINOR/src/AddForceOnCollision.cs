/*
 * Gives any other 2D rigidbody that collides with this object one impulse of the fixed force
 * vector.
 */
using UnityEngine;

public class AddForceOnCollision : MonoBehaviour {

	public Vector3 force;

	void OnCollisionEnter2D(Collision2D collision){
		if (collision.rigidbody != null) {
			collision.rigidbody.AddForce(force, ForceMode2D.Impulse);
		}
	}
}
