/*
 * Plays the named clip on this object's legacy Animation component each time a 2D collision
 * begins.
 */
using UnityEngine;

public class AnimateOnCollision : MonoBehaviour
{
    public string animationName;
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (animation != null)
        {
            animation.Play(animationName);
        }
    }
}
