/*
 * Teleporter that works only while the game state is FEEDING. An entering body is hidden, moved to
 * the end point and held for teleDelay seconds, then turned on again with its velocity rotated to
 * match the end point. Only one body is held at a time; its saved velocity lives in fields.
 */
using UnityEngine;
using System.Collections;

public class Teleporter : MonoBehaviour {

	public GameObject endPoint;
	private Vector3 rotationDiff;
	private bool teleporting;
	public float teleDelay = 1f;
	
	void Start () {
		teleporting = false;
		// Computed once, so rotating either object later does not change the exit direction.
		rotationDiff = endPoint.transform.rotation.eulerAngles - transform.rotation.eulerAngles;
	}
	
	private GameObject obj;
	private Vector2 velocity;
	private float aVelocity;
	
	void OnDisable(){
		StopAllCoroutines ();
		teleporting = false;
		// If the teleporter is turned off while a body is held, the body is let out at once so it
		// is not left hidden.
		if (obj != null && SlingGameManager.instance.state == SlingGameState.FEEDING) {
			obj.SetActive (true);
			obj.rigidbody2D.velocity = velocity;
			obj.rigidbody2D.angularVelocity = aVelocity;
		}
	}

	void OnDestroy(){
		StopAllCoroutines ();
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (SlingGameManager.instance.state == SlingGameState.FEEDING) {
			if (other.rigidbody2D != null && !teleporting) {
				float z = other.gameObject.transform.position.z;
				// Example: teleporter at 0° and end point at 90° means a velocity of (1, 0) exits
				// as (0, 1).
				velocity = Quaternion.Euler (rotationDiff) * other.rigidbody2D.velocity;
				aVelocity = other.rigidbody2D.angularVelocity;
				
				obj = other.gameObject;
				teleporting = true;
				other.rigidbody2D.Sleep ();
				// The body is inactive while it is held; z is kept so its depth does not change.
				other.gameObject.SetActive (false);
				other.gameObject.transform.position = new Vector3 (endPoint.transform.position.x, 
			                                                   endPoint.transform.position.y, z);
				other.rigidbody2D.velocity = Vector2.zero;
				other.rigidbody2D.angularVelocity = 0;
				other.rigidbody2D.WakeUp ();
				
				StartCoroutine (ExitTeleporter ());
			}
		}
	}

	IEnumerator ExitTeleporter(){
		// Release happens only if the state is still FEEDING; otherwise the body stays inactive.
		yield return new WaitForSeconds (teleDelay);
		teleporting = false;
		if (SlingGameManager.instance.state == SlingGameState.FEEDING) {
			obj.SetActive (true);
			obj.rigidbody2D.velocity = velocity;
			obj.rigidbody2D.angularVelocity = aVelocity;
		}
	}
}
