/*
 * Fragment that destroys itself after enough hits from the listed layers, or once it drifts too
 * far from where it started.
 */
using UnityEngine;

public class DestructibleFragment : MonoBehaviour {

	public int maxCollisions = 2;
	public float maxDist = 0.5f;
	public LayerMask[] collisionLayers;
	
	private Vector3 startPos;

	private int currentCollisions;
	
	void Start(){
		startPos = transform.position;
		currentCollisions = 0;
	}

	void OnCollisionEnter2D(Collision2D collision){
		// The comparison needs an exact match, so a mask counts only if it holds this single
		// layer; layer 8 gives 256 and does not match a mask that also has other layers set.
		int layer = 1 << collision.gameObject.layer;
		foreach (LayerMask triggerLayer in collisionLayers) {
			if(layer == triggerLayer.value){
				currentCollisions++;
				if(currentCollisions >= maxCollisions){
					Destroy (this.gameObject);
				}
				break;
			}
		}
	}

	void FixedUpdate(){
		// The limit is relative to the fragment's width: with a width of 2 and maxDist 0.5, it is
		// destroyed once more than 1 unit from its start.
		if (Mathf.Abs ((this.gameObject.transform.position - startPos).magnitude) > this.collider2D.bounds.size.x * maxDist) {
			Destroy(this.gameObject);
		}
	}
}
