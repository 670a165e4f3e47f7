/*
 * Forwards clicks on its collider to the pet's skill and follows the pet each physics step.
 */
using UnityEngine;

public class PetSkillTrigger : MonoBehaviour
{
    public SlingPetObject petObject;

	void OnMouseDown()
    {
        petObject.ActivateSkill();
    }

    void FixedUpdate()
    {
        transform.position = petObject.gameObject.transform.position;
    }
}
