/*
 * Decides at launch whether the running app version is below the required minimum. If it is, it
 * posts a force_upgrade event and shows an upgrade alert whose button calls the given callback on
 * the given GameObject; a true result tells the caller to stop.
 */
using System;
using System.Collections.Generic;
using LORVINOR.Services;
using UnityEngine;

public class ForceUpgradeCheck : MonoBehaviour
{
    public bool CheckForceUpgrade(string currentVersion, string minVersion, GameObject go, string callback)
    {
        if (CompareVersionNumbers(currentVersion, minVersion) < 0)
        {
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            eventData["current_version"] = currentVersion;
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("force_upgrade", eventData);

            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_UPGRADE_TITLE"), Language.Get("LOC_ALERT_UPGRADE_DETAIL"), go, callback, AlertSizeType.MID);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares numerically, part by part, padding the shorter version with zeros, so "1.2" equals
    /// "1.2.0" and "1.10" is greater than "1.9". A non-numeric part makes int.Parse throw.
    /// </summary>
    static int CompareVersionNumbers(string versionA, string versionB)
    {
        List<string> vAParts = new List<string>(versionA.Split('.'));
        List<string> vBParts = new List<string>(versionB.Split('.'));

        while (vAParts.Count < vBParts.Count) vAParts.Add("0");
        while (vBParts.Count < vAParts.Count) vBParts.Add("0");

        for (int i = 0; i < vAParts.Count; i++)
        {
            int vANum = int.Parse(vAParts[i]);
            int vBNum = int.Parse(vBParts[i]);
            if (vANum > vBNum) return 1;
            if (vANum < vBNum) return -1;
        }
        return 0;
    }
}
