/*
 * When the final Next button fires, restarts the preview animation on the "GamePreview_v2" object
 * if it is found.
 */
using UnityEngine;

public class GamePreviewTutorial_01_script : MonoBehaviour {

	public void finalNextButtonPressed () {
		GameObject _tempForCamera = GameObject.Find("GamePreview_v2");
		if (_tempForCamera != null) {
			_tempForCamera.GetComponent<GamePreviewController>().StartGamePreviewAnimation(true);

		}
	}

}
