using UnityEngine;

public class StoryCheckScript : MonoBehaviour {
	public Animation animation;
	public GameObject titleObject;

	void Start () {
		// The saved FENRERENUserId key marks a returning player; only a first-time player sees the
		// intro story.
		if(!PlayerPrefs.HasKey ("FENRERENUserId"))
		{
			animation.Play();
		}
		else
		{
			titleObject.SetActive (true);
			// Returning players go straight to the title, so the scene's skip button is removed
			// rather than left over the title.
			GameObject skipButton = GameObject.Find("StorySkipButton");
			if(skipButton!=null)
			{
				GameObject.Destroy(skipButton);
			}
		}
    }

    void OnDestroy()
    {
        animation = null;
        titleObject = null;
    }
}
