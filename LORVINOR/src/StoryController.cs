/*
 * StartTitleOutAnimation moves the map camera to the main map and plays "Titleout_anim". This
 * happens only when MainSceneController reports the main map as loaded and "Main Map Camera"
 * exists; otherwise the call does nothing.
 */
using UnityEngine;

public class StoryController : MonoBehaviour {
	public Animation animation;

	void StartTitleOutAnimation()
	{
		GameObject mainController = GameObject.Find("MainSceneController");
		if(mainController!=null) {
			if (mainController.GetComponent<MainSceneController> ().isMainMapLoaded) {
				GameObject mainCam = GameObject.Find ("Main Map Camera");
				if (mainCam != null) {
					mainCam.GetComponent<MainMenuMapCameraController> ().StartCameraTransitionToMainMap (true);
					animation.Play ("Titleout_anim");
				}
			}
		}
	}
    void OnDestroy()
    {
        animation = null;
    }
}
