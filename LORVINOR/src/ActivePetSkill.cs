/*
 * Base for a pet's active skill, with activate, continue and deactivate steps and two assignable
 * effect objects.
 */
using UnityEngine;

public abstract class ActivePetSkill : MonoBehaviour
{
    public GameObject activationEffect;
    public GameObject persistentEffect;

    public abstract void ActivateSkill(SlingPetObject petObject);
    public abstract void ContinueSkill();
    public abstract void DeactivateSkill();
}
