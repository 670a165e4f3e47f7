/*
 * Keeps a deep copy of the user's team lists from when this screen starts and compares it with the
 * live lists on exit. If no slot differs and none holds "yet", it loads the main scene directly.
 * Otherwise it checks how full each team is. When that check passes, it pushes the custom data and
 * waits for OnUpdateProfileDone before leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

public class CollectionTeamListSaveScript : MonoBehaviour
{
    public List<object> originalTeamList = new List<object>();

    public CollectionTeamListSaveScript() { }
    /// <summary>
    /// Recursively copies nested List&lt;object&gt; and Dictionary&lt;string, object&gt; values, so
    /// later edits to teamsList do not reach the copy; other values, such as strings, are shared as
    /// they are. A null oldList throws at Count.
    /// </summary>
    public static List<T> CloneList<T>(List<T> oldList) //SAVE ORIGINAL TABLE OBJECT
    {
        List<T> copy = new List<T>(oldList.Count);
        foreach (T item in oldList)
            copy.Add((T)CloneValue(item));
        return copy;
    }

    static object CloneValue(object value)
    {
        List<object> list = value as List<object>;
        if (list != null)
            return CloneList<object>(list);

        Dictionary<string, object> dictionary = value as Dictionary<string, object>;
        if (dictionary != null)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>(dictionary.Count);
            foreach (KeyValuePair<string, object> pair in dictionary)
                copy.Add(pair.Key, CloneValue(pair.Value));
            return copy;
        }

        return value;
    }

    void Start()
    {
        originalTeamList = CloneList<object>(UserCustomData.Instance.teamsList); //SAVE ORIGINAL TABLE OBJECT
    }
    public void HardCopyOriginalTeam()
    {
        originalTeamList = CloneList<object>(UserCustomData.Instance.teamsList); //SAVE ORIGINAL TABLE OBJECT
    }
    public void OnExitCollection()
    {
        // Any nonzero total counts as a change. For example, live ["a","yet"] against original
        // ["a","yet"] still gives 1, because a "yet" slot counts even when unchanged. Teams whose
        // unit count differs from the original add nothing, and each team past the original count
        // adds one.
        int isChanged = 0;
        //index = team, index in index = unit
        for (int i = 0; i < UserCustomData.Instance.teamsList.Count; i++)
        {
            List<object> targetTeam = UserCustomData.Instance.teamsList[i] as List<object>;
            if (i < originalTeamList.Count)
            {
                List<object> originalTeam = originalTeamList[i] as List<object>;
                if (targetTeam.Count == originalTeam.Count)//if unit count per each team is same
                {
                    for (int j = 0; j < targetTeam.Count; j++)
                    {
                        // The cast throws if an original entry is not a string.
                        if (targetTeam[j].Equals((string)originalTeam[j]) == false) /////isChange + isYet
                            isChanged++;
                        if (targetTeam[j].Equals("yet"))
                            isChanged++;
                    }
                }
            }
            else
                isChanged += 1;
        }

        if (isChanged == 0) //if there is no change 
            SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
        else //if there is change and it is different from original, update server
        {
            // True here means the save may go ahead; it becomes false whenever an alert is shown
            // instead.
            bool isBlocked = true;
            int redTable = 0;
            foreach (List<object> team in UserCustomData.Instance.teamsList)
            {
                int willBlock = 0;
                foreach (object o in team)
                {
                    string str = (string)o;
                    if (str.Equals("yet")) //블락 테이블
                    {
                        willBlock++;
                    }
                }

                // A team with no "yet" is full. One with one or two "yet" slots is partly filled
                // and stops the save at once. Three or more "yet" slots pass without an alert.
                if (willBlock == 0)
                {
                    redTable++;
                }
                else if (willBlock > 0 && willBlock < 3)
                {
                    AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_DETAIL"), AlertSizeType.MID);
                    isBlocked = false;
                    break;
                }
            }
            //모든 테이블이 블락이 되어있는 경우 -> 테이블이 다 차지 않았다는 것을 알림!
            if (redTable == 0 && isBlocked)
            {
                AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_DETAIL"), AlertSizeType.MID);
                isBlocked = false;
            }


            if (isBlocked)
            {
                // Subscribes before the call so the completion is not missed; the handler removes
                // itself, keeping one subscription per attempt.
                UserCore.Instance.OnUpdateProfileDone += OnUpdateProfileDone;
                UserCore.Instance.UpdateCustomData(true);
            }
        }

    }

    void OnUpdateProfileDone(FENREREN.Core.FENRERENError error)
    {
        // Unsubscribes first, so a retry does not register the handler twice.
        UserCore.Instance.OnUpdateProfileDone -= OnUpdateProfileDone;

        if (error == null)
        {
            SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
        }
        else
        {
            // Passes this gameObject and "RetryDownloading" to the alert, so a retry goes through
            // the same subscribe-then-update sequence.
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), gameObject, "RetryDownloading", AlertSizeType.MID);
        }
    }

    public void RetryDownloading()
    {
        UserCore.Instance.OnUpdateProfileDone += OnUpdateProfileDone;
        UserCore.Instance.UpdateCustomData(true);
    }

    void OnDestroy()
    {
        originalTeamList = null;
    }
}
