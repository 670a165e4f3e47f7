/*
 * While a body on exactly the chosen layer stays inside the trigger, it is set to mass 10 and zero
 * drag and pushed away from this object's center.
 */
using UnityEngine;

public class ForceField : MonoBehaviour {

	public LayerMask layer;
	public float factor = 4f;
	
	void OnTriggerStay2D(Collider2D other) {
		int trigger = 1 << other.gameObject.layer;
		if (other.rigidbody2D != null && trigger == layer.value) {
			other.rigidbody2D.mass = 10f;
			other.rigidbody2D.drag = 0f;
			Vector2 diff = other.rigidbody2D.transform.position - this.transform.position;
			// Only the direction is kept, so the push has the same strength at any distance inside
			// the field.
			Vector2 force = diff.normalized * factor;
			other.rigidbody2D.AddForce(force, ForceMode2D.Impulse);
		}
	}
}
