using UnityEngine;
using System.Collections;

/* Ghost Pet (Ability)
//
//  PURPOSE: 1. Launches the ghost pet with its trail and 2. Slowly fades the trail out and stops the pet when too faraway
//
//  RESPONSIBLE: Also attached together with the other two abilities' to Hoppy pet! Do not use instantiate, attach the script instead.
//
//  INDEX:
//              A. Start()                                     [initialize]            [start up function]
//              B. Update()                                    [watches]               [checks the distance traveled]
//              C. FadeGhost()                                 [executes]              [executes the fade and stop function]
//              F. SetStartPos()                               [accessor]              [sets start position back to original]
//              G. LaunchGhostPet()                            [handler]               [trail effect, rigidbody and variable reset upon launch]
*/

public class GhostPet : MonoBehaviour {
    	/// <summary>
    	/// Trail time and start width read in Start; the fade scales both from these so a relaunch
    	/// restores the full trail.
    	/// </summary>
    	private float trailStartTime;
        private float trailStartWidth;
        private 	TrailRenderer trailRenderer;
        private	Vector3 startPos;
        private	bool  launched;
		public	float maxDist = 7.0f;
		public	float fadeDist = 2.0f;

//_____________________________________________________________________A________________________________________________________________________
	void Start() {
		launched = false;
		trailRenderer = gameObject.GetComponent<TrailRenderer>();
		if (trailRenderer != null) {
			trailRenderer.enabled = false;
			trailStartTime = trailRenderer.time;
			trailStartWidth = trailRenderer.startWidth;
		}
	}

//_____________________________________________________________________B________________________________________________________________________
	void Update() {
		if (launched) {
			// A restart, or passing maxDist from the launch point, ends the flight once; clearing
			// launched stops this from restarting the fade each frame.
			if (SlingGameManager.instance.state == SlingGameState.NONE || (transform.position - startPos).magnitude > maxDist) {
                launched = false;
                if (trailRenderer != null) {
                    // Stopping first keeps only one fade running over the trail.
                    StopCoroutine("FadeGhost");
                    StartCoroutine("FadeGhost");
                }
			}
		}
	}

//_____________________________________________________________________C________________________________________________________________________
	IEnumerator FadeGhost() {
		while ((transform.position - startPos).magnitude < maxDist + fadeDist) {
			// Factor drops from 1 at maxDist to 0 at maxDist + fadeDist; with 7 and 2, a pet 8
			// units out gets 0.5 of the trail time and width.
			float factor = Mathf.Clamp01((maxDist + fadeDist - (transform.position - startPos).magnitude)/fadeDist);
			trailRenderer.time = trailStartTime * factor;
			trailRenderer.startWidth = trailStartWidth * factor;
			yield return new WaitForSeconds(0.1f);
		}
		
		// The short wait lets the last trail segment vanish before the pet is stopped.
		yield return new WaitForSeconds(0.5f);
		// This runs only once the pet is past maxDist + fadeDist; on a restart inside that range
		// the loop keeps waiting.
		rigidbody2D.velocity = Vector2.zero;
		rigidbody2D.angularVelocity = 0;
		trailRenderer.enabled = false;
	}

//_____________________________________________________________________F________________________________________________________________________	
	public void SetStartPos(Vector3 position) {
		startPos = position;
	}
	
//_____________________________________________________________________G________________________________________________________________________	
	public void LaunchGhostPet(Vector2 direction, float heavyness) {
        StopCoroutine("FadeGhost");
        rigidbody2D.Sleep();
        // Toggling the object off and on around the move cuts any old motion and trail from the
        // previous flight.
        gameObject.SetActive(false);
        transform.position = startPos;
		gameObject.SetActive(true);
        rigidbody2D.angularVelocity = 0;
        rigidbody2D.WakeUp();
        
		launched = true;
		if (trailRenderer != null) {
			trailRenderer.enabled = true;
			trailRenderer.time = trailStartTime;
			trailRenderer.startWidth = trailStartWidth;
		}
		
		// Heavyness is applied as gravity scale, and direction is used as the velocity itself, not
		// as a force.
		rigidbody2D.gravityScale = heavyness;
        rigidbody2D.velocity = direction;

    }//End of LaunchGhostPet

}//	End of Class 
