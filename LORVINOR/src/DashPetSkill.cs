/*
 * A pet skill with a fixed number of dashes, each an impulse along the current velocity.
 * ActivateSkill does the first dash and each ContinueSkill does one more. The skill ends through
 * the pet object when the dashes run out or activationTime expires.
 */
using UnityEngine;

//Dash in the direction of velocity
public class DashPetSkill : ActivePetSkill {

	public int numDashes = 3;
	public float activationTime = 2;

	public float dashForce;

	SlingPetObject petObject;
	int currentDashes;
	float skillTimeLeft;

	public override void ActivateSkill (SlingPetObject petObject)
	{
		// The activation dash counts as the first. With 3, activation plus two continues use them
		// all, and with 1 the skill ends at once.
		currentDashes = numDashes - 1;
		skillTimeLeft = activationTime;

		this.petObject = petObject;
		// A zero velocity normalizes to zero, so no force is added.
		petObject.rigidbody2D.AddForce(petObject.rigidbody2D.velocity.normalized * dashForce, ForceMode2D.Impulse);

		if (activationEffect != null)
		{
			activationEffect.SetActive(false);
			activationEffect.SetActive(true);
		}

		if (persistentEffect != null)
		{
			persistentEffect.SetActive(true);
		}

		if (currentDashes <= 0)
		{
			// Zeroed so Update does not ask the pet object to deactivate again.
			skillTimeLeft = 0;
			petObject.DeactivateSkill();
		}
	}

	public override void ContinueSkill ()
	{
		currentDashes--;
		petObject.rigidbody2D.AddForce(petObject.rigidbody2D.velocity.normalized * dashForce, ForceMode2D.Impulse);

		if (activationEffect != null)
		{
			activationEffect.SetActive(false);
			activationEffect.SetActive(true);
		}

		if (currentDashes <= 0)
		{
			skillTimeLeft = 0;
			petObject.DeactivateSkill();
		}
	}

	public override void DeactivateSkill ()
	{
		// Only the persistent effect is hidden here.
		if (persistentEffect != null)
		{
			persistentEffect.SetActive(false);
		}
	}

	void Update()
	{
		if (skillTimeLeft > 0)
		{
			skillTimeLeft -= Time.deltaTime;
			if (skillTimeLeft <= 0)
			{
				petObject.DeactivateSkill();
			}
		}
	}
	
}
