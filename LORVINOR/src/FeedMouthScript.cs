/*
 * Shows the mouth object when OpenMouth is called and hides it after mouthOpenTime seconds,
 * counted down in Update. Calling OpenMouth again restarts the countdown.
 */
using UnityEngine;

public class FeedMouthScript : MonoBehaviour {
    public GameObject mouth;
    public float mouthOpenTime = 0.3f;
    private float currentOpenTime;

    public void OpenMouth() {
        mouth.SetActive(true);
        currentOpenTime = mouthOpenTime;
    }

	// Update is called once per frame
	void Update () {
	    if (currentOpenTime > 0) {
            currentOpenTime -= Time.deltaTime;
            if (currentOpenTime <= 0) {
                mouth.SetActive(false);
            }
        }
	}

    void OnDestroy() {
        mouth = null;
    }
}
