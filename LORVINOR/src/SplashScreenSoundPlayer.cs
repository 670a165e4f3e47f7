/*
 * Plays the attached AudioSource once, delaySeconds after Start. The coroutine raises the play
 * flag after the wait, and the next Update plays the sound and lowers the flag.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class SplashScreenSoundPlayer: MonoBehaviour
{
    private bool play;
    public float delaySeconds;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine(enableTimer(delaySeconds));
	}

    public IEnumerator enableTimer(float delaySeconds)
    {
        play = false;
        yield return new WaitForSeconds(delaySeconds);
        play = true;
    }

    // Update is called once per frame
    void Update()
    {
       if (play)
            {
                audio.Play();
                play = false;
            }

    }

}
