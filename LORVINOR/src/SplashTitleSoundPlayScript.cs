/*
 * Loads a clip by its Resources path into the attached AudioSource and plays it.
 */
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class SplashTitleSoundPlayScript : MonoBehaviour 
{
    private void PlaySound(string soundFileName)
	{
		AudioClip audioClip = (AudioClip)Resources.Load(soundFileName);
		
		audio.clip = audioClip;
		audio.Play();
	}
}
