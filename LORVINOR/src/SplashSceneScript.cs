/*
 * Loads the scene named in nextScene, by default Title, on request.
 */
using UnityEngine;

public class SplashSceneScript : MonoBehaviour 
{
	public string nextScene = "Title";
	
	public void LoadNextScene()
	{
		Application.LoadLevel(nextScene);
	}
}
