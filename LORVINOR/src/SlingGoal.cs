/*
 * Goal zone: feed on the feed layer goes back to the ObjectPool, the sling pet reports to the game
 * manager, and anything on one of the extra layers is destroyed.
 */
using UnityEngine;

public class SlingGoal : MonoBehaviour {

	public LayerMask feedLayer;
	public LayerMask slingLayer;
	public LayerMask[] extraLayers;

	void OnTriggerEnter2D(Collider2D other) {
		// All comparisons need an exact single-layer mask, since a mask must equal this one bit.
		int trigger = 1 << other.gameObject.layer;
		if(trigger == feedLayer.value){
			ObjectPool.instance.PoolObject(other.gameObject);
		}

		if (trigger == slingLayer.value) {
			SlingPetObject pet = other.gameObject.GetComponent<SlingPetObject>();
			// Only a body whose GameObject name is exactly "SlingPetObject" ends the sling; other
			// objects with the component do not.
			if(pet != null && pet.gameObject.name == "SlingPetObject"){
				SlingGameManager.instance.SlingDone();
			}
		}
		
		foreach (LayerMask triggerLayer in extraLayers) {
			if (trigger == triggerLayer.value) {
				Destroy (other.gameObject);
				break;
			}	
		}
	}
}
