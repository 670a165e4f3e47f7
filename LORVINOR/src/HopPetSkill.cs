using UnityEngine;

/* Hop Pet (Ability)
//
//  PURPOSE: Triggers upward boost in a hop gesture and spawns the first hop effect.
//
//  RESPONSIBLE: Also attached together with the other two abilities' to Hoppy pet! Do not use instantiate, attach the script instead.
//
//  INDEX:
//              A. ActivateSkill()                             [executes]              [input script #4]
//              B. ContinueSkill()                             [executes]              [input script #7]
//              C. DeactivateSkill()                           [executes]              [input script #3]
//			D. Update()                        [executes]              [checks hop timer]
*/

public class HopPetSkill : ActivePetSkill {

	private SlingPetObject petObject;
	
	private int currentHops;
	
	public int numHops = 3;
	
	public float hopForce;
	
	public float activationTime = 2f;
	
	private float skillTimeLeft;
	
//_____________________________________________________________________A________________________________________________________________________
	public override void ActivateSkill(SlingPetObject petObject) {
		skillTimeLeft = activationTime;
		// The activation hop counts as the first, so numHops 3 leaves two hops for ContinueSkill.
		currentHops = numHops - 1;
		this.petObject = petObject;
		this.petObject.rigidbody2D.AddForce(Vector2.up * hopForce, ForceMode2D.Impulse);
		if (activationEffect != null) {
			// Turning the effect off then on restarts it even if it is still playing.
			activationEffect.SetActive(false);
			activationEffect.SetActive(true);
		}
		if (persistentEffect != null) {
			persistentEffect.SetActive(true);
		}
		// With numHops of 1 or less, the skill ends right after the first hop.
		if (currentHops <= 0) {
			skillTimeLeft = 0f;
			petObject.DeactivateSkill();
		}
	}//End of ActivateSkill

//_____________________________________________________________________B________________________________________________________________________
	public override void ContinueSkill() {
		// The count is decremented before the hop, so the last allowed hop also deactivates the
		// skill.
		currentHops--;
		this.petObject.rigidbody2D.AddForce(Vector2.up * hopForce, ForceMode2D.Impulse);
		if (activationEffect != null) {
			activationEffect.SetActive(false);
			activationEffect.SetActive(true);
		}
		if (currentHops <= 0) {
			// Zeroing the timer keeps Update from deactivating the skill a second time.
			skillTimeLeft = 0f;
			petObject.DeactivateSkill();
		}	
	}//End of ContinueSkill

//_____________________________________________________________________C________________________________________________________________________
	public override void DeactivateSkill() {
		if (persistentEffect != null) {
			persistentEffect.SetActive(false);
		}
	}//End of DeactivateSkill

//_____________________________________________________________________D________________________________________________________________________
	void Update () {
		// The skill ends after activationTime seconds even if hops remain.
		if (skillTimeLeft > 0f) {
			skillTimeLeft -= Time.deltaTime;
			if (skillTimeLeft <= 0f) {
				petObject.DeactivateSkill();
			}
		}
	}//End of Update
	

}//	End of Class 
