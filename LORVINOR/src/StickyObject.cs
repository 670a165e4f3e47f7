/*
 * When a body on exactly one of the listed layers collides with this object, it gets a StuckObject
 * that holds it here.
 */
using UnityEngine;

public class StickyObject : MonoBehaviour {
	
	public LayerMask[] layers;

	void OnCollisionEnter2D(Collision2D other){
		int col = 1 << other.gameObject.layer;
		foreach (LayerMask layer in layers) {
			if(col == layer.value){
				// The check means a body is attached only once, even after many collisions.
				if(other.gameObject.GetComponent<StuckObject>() == null){
					StuckObject o = other.gameObject.AddComponent("StuckObject") as StuckObject;
					o.stickToObject(this);
				}
				break;
			}
		}
	}
}
