/*
 * Skipping destroys every listed story animation object and then the skip button itself.
 */
using UnityEngine;

public class StorySkipButtonScript : MonoBehaviour {
	public GameObject[] sotryAnimations;

    void SkipStory()
    {
        foreach(GameObject sotryAnimation in sotryAnimations)
        {
            Destroy(sotryAnimation);
        }
		Destroy(gameObject);
    }

    void OnDestroy()
    {
        sotryAnimations = null;
    }
}
