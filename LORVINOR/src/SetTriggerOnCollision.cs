/*
 * Sets the named trigger on this object's Animator whenever a 2D collision begins; nothing happens
 * if there is no Animator.
 */
using UnityEngine;

public class SetTriggerOnCollision : MonoBehaviour {

	public string trigger;

	void OnCollisionEnter2D(Collision2D collision){
		Animator anim = this.gameObject.GetComponent<Animator>();
		if (anim != null) {
			anim.SetTrigger(trigger);
		}
	}
}
