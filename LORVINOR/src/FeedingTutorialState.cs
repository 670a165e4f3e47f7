/*
 * One tutorial step that ends itself after timeout seconds, or as soon as the manager's State
 * moves away. Ending while still current sends method to target and advances the manager to
 * nextState. Either way, the object is then deactivated.
 */
using UnityEngine;

public class FeedingTutorialState : MonoBehaviour {
    public FIELD_TUTORIAL_STATE state;
    public int timeout = 0;
    public GameObject target;
    public string method;
    public FIELD_TUTORIAL_STATE nextState;

    private float timeOutTime;

    void OnEnable() {
        // A timeout of zero or less sets no new deadline.
        if (timeout > 0) {
            timeOutTime = Time.time + timeout;
        }
    }

	// Update is called once per frame
	void Update () {
	    if (timeOutTime != 0 && timeOutTime < Time.time || FeedingTutorialManager.instance.State != state) {
            EndState ();
        }
	}

    public void EndState() {
        if (FeedingTutorialManager.instance.State == state) {
            if (target != null) {
                target.SendMessage (method);
            }
            if (nextState != FIELD_TUTORIAL_STATE.NONE) {
                FeedingTutorialManager.instance.State = nextState;
            }
        }
        gameObject.SetActive (false);
    }
}
