/*
 * A timed pet skill that shows skillObject for activationTime seconds. Update counts the timer
 * down and then asks the pet object to end the skill. DeactivateSkill hides the object and the
 * persistent effect and zeroes the timer.
 */
using UnityEngine;

//Attract nearby golds within the attractor
public class AttractorPetSkill : ActivePetSkill {

	public float activationTime;
	public GameObject skillObject;

	float skillTimeLeft;
	SlingPetObject petObject;

	/// <summary>
	/// Kept hidden until the skill is activated.
	/// </summary>
	void Awake()
	{
		skillTimeLeft = 0;
		skillObject.SetActive(false);
	}

	public override void ActivateSkill (SlingPetObject petObject)
	{
		skillTimeLeft = activationTime;
		this.petObject = petObject;

		skillObject.SetActive(true);

		if (activationEffect != null)
		{
			// Turning the effect off and then on restarts it, even if it is still active.
			activationEffect.SetActive(false);
			activationEffect.SetActive(true);
		}

		if (persistentEffect != null)
		{
			persistentEffect.SetActive(true);
		}
	}

	public override void ContinueSkill ()
	{
	}

	public override void DeactivateSkill ()
	{
		skillObject.SetActive(false);
		skillTimeLeft = 0;

		if (persistentEffect != null)
		{
			persistentEffect.SetActive(false);
		}
	}

	void Update()
	{
		// DeactivateSkill zeroes the timer, so the countdown stops when the skill is ended early.
		if (skillTimeLeft > 0)
		{
			skillTimeLeft -= Time.deltaTime;
			if (skillTimeLeft <= 0)
			{
				petObject.DeactivateSkill();
			}
		}
	}

	void OnDestroy()
	{
		skillObject = null;
	}
}
