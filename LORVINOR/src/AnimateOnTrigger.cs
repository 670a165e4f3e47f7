/*
 * Plays the named clip on this object's legacy Animation component whenever a 2D collider enters
 * its trigger.
 */
using UnityEngine;

public class AnimateOnTrigger : MonoBehaviour {

	public string animationName;

	
	void OnTriggerEnter2D(Collider2D other) {
		if (animation != null) {
			animation.Play (animationName);
		}
	}
}
