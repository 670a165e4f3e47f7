/*
 * Two-ended portal: a body entering either end is moved to the other end at the same offset,
 * scaled by the ratio of the two ends' x scales, and keeps its velocity and spin. PortalEnd
 * reports enters and exits with the end's id. The two flags stop a body that has just arrived from
 * being sent straight back.
 */
using UnityEngine;

public class Portal : MonoBehaviour {

	public GameObject portal1;
	public GameObject portal2;

	/// <summary>
	/// Set when a body is sent from end 1 to end 2, which blocks sending from end 2 back to end 1
	/// until an exit at end 2 clears it; the second flag works the same way in the other direction.
	/// </summary>
	private bool isTransferring1to2;
	private bool isTransferring2to1;

	void Start(){
		isTransferring1to2 = false;
		isTransferring2to1 = false;
	}

	public void OnPortalEnter(Collider2D other, int portal){
		if (other.rigidbody2D != null) {
			if(portal == 1 && !isTransferring2to1){
				// Example: end 1 has x scale 1 and end 2 has x scale 2, so rel is 2; a body 0.5
				// units right of end 1 comes out 1 unit right of end 2 and twice as large.
				float rel = portal2.transform.localScale.x/portal1.transform.localScale.x;
				Vector2 v = other.rigidbody2D.velocity;
				float aV = other.rigidbody2D.angularVelocity;

				// Velocity and spin are saved first, then restored after the move, so the body
				// leaves with the same motion.
				other.rigidbody2D.Sleep();
				other.gameObject.SetActive(false);
				other.gameObject.transform.position = 
					portal2.transform.position + rel * (other.transform.position - portal1.transform.position);
				other.gameObject.SetActive(true);
				other.rigidbody2D.velocity = v;
				other.rigidbody2D.angularVelocity = aV;

				other.gameObject.transform.localScale =  
					other.gameObject.transform.localScale * rel;

				other.rigidbody2D.WakeUp();
				isTransferring1to2 = true;
			}

			if(portal == 2 && !isTransferring1to2){
				float rel = portal1.transform.localScale.x/portal2.transform.localScale.x;
				Vector2 v = other.rigidbody2D.velocity;
				float aV = other.rigidbody2D.angularVelocity;

				other.rigidbody2D.Sleep();
				other.gameObject.SetActive(false);
				other.gameObject.transform.position = 
					portal1.transform.position + rel * (other.transform.position - portal2.transform.position);
				other.gameObject.SetActive(true);
				other.rigidbody2D.velocity = v;
				other.rigidbody2D.angularVelocity = aV;
				
				other.gameObject.transform.localScale =  
					other.gameObject.transform.localScale * rel;

				other.rigidbody2D.WakeUp();
				isTransferring2to1 = true;
			}
		}
	}

	public void OnPortalExit(Collider2D other, int portal){
		if(portal == 1 && isTransferring2to1){
			isTransferring2to1 = false;
		}
		
		if(portal == 2 && isTransferring1to2){
			isTransferring1to2 = false;
		}
	}
}
