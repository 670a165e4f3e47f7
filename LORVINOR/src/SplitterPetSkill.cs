/*
 * A pet skill that, on activation, launches a pool of skillObject copies in a fan around the pet's
 * current velocity, optionally freezes the pet, and ends after activationTime seconds. Awake
 * builds the pool and the fan spacing once, and ActivateSkill launches the copies. Update counts
 * down, wakes the pet once freezeTime remains and finally asks the pet object to deactivate.
 * DeactivateSkill hides and stops every copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplitterPetSkill : ActivePetSkill
{
    public GameObject skillObject;
    public float activationTime;
    public float startForce;
    public int numObjects;
    public bool freeze = true;
    public float freezeTime = 1.0f;

    private float skillTimeLeft;
    private SlingPetObject petObject;
    private List<GameObject> skillObjects;
    private float angle;
    private float divisionFactor;

    private void Awake()
    {
        skillTimeLeft = 0.0f;
        // The template is hidden so that only the pooled copies appear.
        skillObject.SetActive(false);

        skillObjects = new List<GameObject>();

        // The pool size is fixed here, so a later change to numObjects does not resize it.
        for (int i=0; i<numObjects; ++i)
        {
            GameObject newSkillObject = Instantiate(skillObject, transform.position, Quaternion.identity) as GameObject;
            newSkillObject.SetActive(false);

            skillObjects.Add(newSkillObject);
        }

        // Spreads the copies evenly: with numObjects 3, angle is 45 and divisionFactor is 1,
        // giving offsets of -45, 0 and 45 degrees; with 1 the single copy goes straight ahead.
        angle = 180.0f / (numObjects + 1);
        divisionFactor = (numObjects - 1) / 2.0f;
    }

    public override void ActivateSkill(SlingPetObject petObject)
    {
        skillTimeLeft = activationTime;

        this.petObject = petObject;

        for (int i = 0; i < numObjects; ++i)
        {
            skillObjects[i].transform.position = transform.position;
            skillObjects[i].SetActive(true);
            // A pet with zero velocity gives a zero direction, so the copies get no push.
            Vector2 direction = (Quaternion.AngleAxis((i - divisionFactor) * angle, Vector3.forward) * (Vector3)petObject.rigidbody2D.velocity).normalized;
            skillObjects[i].rigidbody2D.AddForce(direction * startForce, ForceMode2D.Impulse);
        }

        if(freeze)
        {
            // Sleep stops the pet's physics until WakeUp is called.
            petObject.rigidbody2D.Sleep();
        }

        if (activationEffect != null)
        {
            // Turning the effect off and on again restarts it even if it is already active.
            activationEffect.SetActive(false);
            activationEffect.SetActive(true);
        }

        if(persistentEffect != null)
        {
            persistentEffect.SetActive(true);
        }
    }

    public override void ContinueSkill()
    {

    }

    public override void DeactivateSkill()
    {
        skillTimeLeft = 0.0f;

        if (freeze)
        {
            petObject.rigidbody2D.WakeUp();
        }

        foreach (GameObject skillObject in skillObjects)
        {
            skillObject.SetActive(false);
            // Clearing both velocities makes the next activation start from rest.
            skillObject.rigidbody2D.velocity = Vector2.zero;
            skillObject.rigidbody2D.angularVelocity = 0.0f;
        }

        if (persistentEffect != null)
        {
            persistentEffect.SetActive(false);
        }
    }
    
    private void Update()
    {
        if (skillTimeLeft > 0.0f)
        {
            skillTimeLeft -= Time.deltaTime;
            
            if (freeze)
            {
                // This wakes the pet once freezeTime or less remains, and repeats every frame
                // after that: activationTime 3 with freezeTime 1 freezes for about 2 seconds.
                if (skillTimeLeft - freezeTime <= 0.0f)
                {
                    petObject.rigidbody2D.WakeUp();
                }
            }

            if (skillTimeLeft <= 0.0f)
            {
                // Ending is handed to the pet object instead of being done here directly.
                petObject.DeactivateSkill();
            }
        }
    }

    void OnDestroy()
    {
        skillObject = null;
    }
}
