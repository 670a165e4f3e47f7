/*
 * Takes a snapshot of the user's team lists when the scene starts. When OnExitCollection runs, it
 * compares the live lists with that snapshot. CloneList copies nested List<object> values
 * recursively, so later edits to the live teams cannot reach the snapshot. If nothing differs, the
 * scene just returns to MainScene. If something differs, it saves and returns only when no team
 * has one or two "yet" slots; otherwise it stays put.
 */
using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;

public class CollectionExitButtonScript : MonoBehaviour {
    public List<object> originalTeamList = new List<object>();

    /// <summary>
    /// Returns null for null input. Otherwise it returns a new list in which nested
    /// List&lt;object&gt; entries are copied as well, while any other element, such as a string, is
    /// kept as the same reference.
    /// </summary>
    public static List<T> CloneList<T>(List<T> oldList)
    {
        if (oldList == null) {
            return null;
        }

        List<T> newList = new List<T>(oldList.Count);
        foreach (T item in oldList) {
            newList.Add((T)CloneValue(item));
        }
        return newList;
    }

    private static object CloneValue(object value)
    {
        List<object> innerList = value as List<object>;
        if (innerList != null) {
            return CloneList<object>(innerList);
        }
        return value;
    }

	// Use this for initialization
	void Start () {
        originalTeamList = CloneList<object>(Singleton<UserCustomData>.Instance.teamsList);
	}
	
	private void OnExitCollection() {
        int unchangedTeamsCounter = 0;
        //compare two custom data.
        for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) {
            List<object> _newTeam = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
            List<object> _oldTeam = originalTeamList[i] as List<object>;

            // Teams whose lengths differ are not compared entry by entry. Within a same-length
            // team, each position whose id differs adds one to the counter.
            if (_newTeam.Count == _oldTeam.Count) {
                for (int j = 0; j < _newTeam.Count; j++) {
                    if (_newTeam[j].Equals((string)_oldTeam[j]) == false) {
                        unchangedTeamsCounter += 1;
                    }
                }
            }
        }
            

        if (unchangedTeamsCounter == 0) {
            SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
        } else {
            //tell the datahandler the pets has been changed.
            bool fullyFormed = true;
            foreach (List<object> pTeam in Singleton<UserCustomData>.Instance.teamsList) {
                int yetCounter = 0;
                foreach (object pEntitlement in pTeam) {
                    string _pEntitlementString = (string)pEntitlement;
                    if (_pEntitlementString.Equals("yet")) {
                        yetCounter += 1;
                    }
                }

                // A team with one or two "yet" entries is partly filled and blocks the save. For
                // example, [id, yet, yet] gives 2 and blocks it, while [yet, yet, yet] gives 3 and
                // [a, b, c] gives 0, and both are allowed.
                if (yetCounter > 0 && yetCounter < 3) {
                    fullyFormed = false;
                    break;
                }
            }

            if (fullyFormed) {
                Singleton<UserCore>.Instance.UpdateCustomData(true);
                SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
            }
        }
	}

    void OnDestroy() {
        originalTeamList = null;
    }
}
