/*
 * On Awake, enables the linked LoadedTutorialManager only when every level is finished; otherwise
 * it deactivates and destroys its own game object.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

public class GameOverTutorialManager : MonoBehaviour {

	public LoadedTutorialManager aLoadedTutorialManager;

	// Use this for initialization
	void Awake () {
		if (UserCustomData.Instance.allLevelFinished) {
			this.aLoadedTutorialManager.enabled = true;
		} else {
			this.gameObject.SetActive(false);
			Destroy(this.gameObject);
		}
	}

	void OnDestroy() {
		this.aLoadedTutorialManager = null;
	}
}
