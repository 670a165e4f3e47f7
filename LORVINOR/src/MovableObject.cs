/*
 * Lets the player drag this object with the mouse from press to release, moving it only in x and
 * y.
 */
using UnityEngine;

public class MovableObject : MonoBehaviour {

	private bool followInput;
	
	void Start(){
		followInput = false;
	}
	void OnMouseDown () {
		followInput = true;
	}

	void OnMouseUp(){
		followInput = false;
	}

	void LateUpdate(){
		if (followInput) {
			Vector3 screenWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// The z value is kept so the object's depth and draw order stay the same while it is
			// dragged.
			transform.position = new Vector3(screenWorldPos.x, screenWorldPos.y, transform.position.z);
		}
	}
}
