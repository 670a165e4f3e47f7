/*
 * Plays a randomly chosen Animator trigger on a child of this object. Start seeds Unity's random
 * generator from the clock. PlayAnimation clears the bool named by animationName, picks one of
 * animationNames, stores it in animationName and sets it as a trigger. StopAnimation later clears
 * that same parameter.
 */
using UnityEngine;

// Object poke event helper
public class ObjectPokeHelper : MonoBehaviour
{
    public string animationName = "avatar_poke";
    public string idleAnimationName = "creature_idle1";
    bool isCharacterAnimating = false;
    public string[] animationNames;
    int seed;

    void Start()
    {
        seed = (int)System.DateTime.Now.Ticks;
        Random.seed = seed;
	}

    private void playAnimation()
    {
        PlayAnimation(this.gameObject);
    }

    private void PlayAnimation(GameObject targetAvatarObject)
    {
        Animator animator = targetAvatarObject.GetComponentInChildren<Animator>();

        if(animator != null)
        {
            // Integer Random.Range excludes the maximum, so the index always falls inside a
            // non-empty animationNames.
            int randomNumber = Random.Range(0, animationNames.Length);            
		    animator.SetBool(animationName, false);
		    animationName = animationNames[randomNumber];
		    animator.SetTrigger(animationName);

			animator.applyRootMotion = false;
        }
    }

    private void StopAnimation(GameObject targetAvatarObject)
    {
        if (targetAvatarObject != null)
        {
            Animator animator = targetAvatarObject.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetBool(animationName, false);
            }

            isCharacterAnimating = false;
        }
    }

    private void OnDestroy()
    {
        CancelInvoke("StopAnimation");
    }
}
