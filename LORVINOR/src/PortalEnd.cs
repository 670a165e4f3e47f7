/*
 * Attached to one end of a Portal; forwards its trigger enters and exits with its id, which must
 * be 1 or 2.
 */
using UnityEngine;

public class PortalEnd : MonoBehaviour {

	public Portal portal;

	public int portalId;

	void OnTriggerEnter2D(Collider2D other) {
		portal.OnPortalEnter (other, portalId);
	}
	void OnTriggerExit2D(Collider2D other) {
		portal.OnPortalExit (other, portalId);
	}
}
