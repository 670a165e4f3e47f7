/*
 * Makes a body follow a StickyObject after contact. A hidden child GameObject, parented to the
 * sticky object, marks the attach point, and the body copies that point's position and rotation
 * every frame. The link breaks if the sticky object is turned off, or if the body gets more than
 * twice its first distance away.
 */
using UnityEngine;

public class StuckObject : MonoBehaviour {

	private StickyObject stickyObj;
	private float dist = 0f;
	private GameObject followObject;
	
	void OnDisable () {
		Detach ();
	}

	void Detach(){
		Destroy (this.followObject);
		Destroy (this);
	}

	public void stickToObject( StickyObject stickyObj){
		this.stickyObj = stickyObj;
		// Saved so LateUpdate can tell when the body has been pulled away.
		dist = (this.transform.position - stickyObj.transform.position).magnitude;
		// As a child of the sticky object, this marker moves and turns with it and keeps the
		// body's relative pose.
		followObject = new GameObject ();
		followObject.transform.position = this.transform.position; 
		followObject.transform.rotation = this.transform.rotation;
		followObject.transform.parent = stickyObj.transform;
	}
	void LateUpdate(){
		if (!stickyObj.gameObject.GetActive () || !stickyObj.enabled) {
			Detach();
		}else if((this.transform.position - stickyObj.transform.position).magnitude > dist * 2){
			Detach();
		} else{
			if(rigidbody2D != null){
				rigidbody2D.MovePosition(followObject.transform.position);
				transform.rotation = followObject.transform.rotation;
			} else{
				transform.position = followObject.transform.position;
				transform.rotation = followObject.transform.rotation;
			}
		}
	}
}
