using UnityEngine;

/// <summary>
/// The object that follows the finger while the player swipes during a shot. Every physics step
/// it pushes the bodies it touches with the swipe force of the last frame.
/// </summary>
public class PetFollowObject : MonoBehaviour {

	public float forceFactor = 100f;

	private Vector2 force;

	public void SetForce(Vector3 _force) {
		force = _force;
	}

	void OnTriggerStay2D(Collider2D other) {
		if (other.rigidbody2D != null) {
			other.rigidbody2D.AddForce(force * forceFactor, ForceMode2D.Impulse);
		}
	}
}
