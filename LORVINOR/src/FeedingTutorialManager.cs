/*
 * Drives the feeding tutorial. Setting State finds the first StatePrefabs entry for that state and
 * activates its object, except when the state is unchanged and the entry is not marked repeat. A
 * static instance is set in Awake. The spawn-stage value lives on the game manager, is reset to
 * RED in Start and is advanced by one per IncreaseSpawnState.
 */
using UnityEngine;

[System.Serializable]
public class StatePrefabs {
    public FeedingTutorialState stateObj;
    public bool repeat = false;
}

public class FeedingTutorialManager : MonoBehaviour {

    public static FeedingTutorialManager instance;
    public StatePrefabs[] statePrefabs;
    public FeedingTutorialState currentPrefab = null;
    private FIELD_TUTORIAL_STATE state;
    public FIELD_TUTORIAL_STATE State {
        get { return state; }
        set {
            for(int i = 0; i < statePrefabs.Length; i++) {
                if (statePrefabs[i].stateObj.state == value) {
                    if (statePrefabs[i].repeat || state != value) {
                        currentPrefab = statePrefabs[i].stateObj;
                        currentPrefab.gameObject.SetActive(true);
                    }
                    break;
                }
            }
            // The new state is stored even when no entry matches it.
            state = value;
        }
    }


	// Use this for initialization
	void Awake () {
        instance = this;
        state = FIELD_TUTORIAL_STATE.NONE;
    }
	
    void Start() {
        SlingGameManager.instance.aFIELD_TUTORIAL_STATE = FIELD_SPAWN_STATE.RED;
    }

    public void EndState() {
        if (currentPrefab != null && currentPrefab.state == State) {
            currentPrefab.EndState ();
        }
    }

    public void IncreaseSpawnState() {
        SlingGameManager.instance.aFIELD_TUTORIAL_STATE += 1;
    }

    public int GetSpawnState() {

        return (int)SlingGameManager.instance.aFIELD_TUTORIAL_STATE;
    }
}
