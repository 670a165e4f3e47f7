/*
 * Shows a gacha's prizes as horizontal pages and pages through them on its own. The names are
 * resolved to asset infos and sorted, one cell per asset is filled through
 * GachaDetailPetCellScript, and a SpringPanel moves the list one screen width at a time. Each move
 * ends by scheduling the next one two seconds later, until the object is disabled.
 */
using System.Collections.Generic;
using System;
using LORVINOR.Base;
using FENREREN.Gachas;
using UnityEngine;

public class GachaDetailPetScroll : ScrollPanel {
    
    List<AssetInfo> assetList = new List<AssetInfo>();
    SpringPanel sp;
    int autoScrollCurrentIndex;

    public void StartScrollView (List<string> _assetNameList) {
        assetList.Clear ();
        // Sorts the caller's list in place, in descending order.
        _assetNameList.Sort((s1, s2) => s2.CompareTo(s1));
        foreach (string assetName in _assetNameList) {
            assetList.Add(CollectionCore.Instance.GetAssetInfoByName(assetName));
        }
        
        // Assets with the same display title are ordered by ascending rarity, so rarity 1 comes
        // before rarity 3; all others are ordered by descending asset name.
        assetList.Sort((a, b)=> {
            string value1 = a.asset.Name;
            string value2 = b.asset.Name;
            if (a.asset.GetCustom ("displayTitle").Equals (b.asset.GetCustom ("displayTitle"))) {
                int rarity1 = 0;
                int rarity2 = 0;
                rarity1 = int.Parse (a.asset.GetCustom ("rarity").ToString ());
                rarity2 = int.Parse (b.asset.GetCustom ("rarity").ToString ());

                return rarity1.CompareTo(rarity2);
            }else{

                return value2.CompareTo(value1);
            }
        });
        int count = assetList.Count;
        Show(count);
        StartAutoScroll ();
    }

    GameObject aCell;

    public override void SetUpCell (int _currentIndex, GameObject _aCell)
    {
        aCell = _aCell;
        GachaDetailPetCellScript cell = _aCell.GetComponent<GachaDetailPetCellScript> ();
        cell.SetUpItem (assetList [_currentIndex]);  
    }

    public override void ClearData ()
    {
        base.ClearData ();
    }

    public override void SetUpScrollViewSetting ()
    {
      
    }

    /// <summary>
    /// Removes this handler from the last spring, then schedules the next move two seconds later.
    /// </summary>
    void StartAutoScroll(){
        if (sp != null && sp.onFinished != null) {
            sp.onFinished -= StartAutoScroll;
            sp = null;
        }
        Invoke ("DoAutoScroll", 2.0f);
    }

    void DoAutoScroll () {
        // One page per asset.
        if (autoScrollCurrentIndex < assetList.Count - 1) {
            autoScrollCurrentIndex ++;
        } else {
            autoScrollCurrentIndex = 0;
        }
        sp = SpringPanel.Begin (this.gameObject, new Vector3 (-UIPositionHelpUtil.GetScreenWidth () * autoScrollCurrentIndex, this.transform.localPosition.y, 0), 8.0f);
        // The handler is added only when the spring has none, so one finish schedules one move.
        if (sp.onFinished == null) {
            sp.onFinished += StartAutoScroll;
        }
    }

    /// <summary>
    /// Cancelling the pending invoke and unhooking the spring end the loop; autoScrollCurrentIndex
    /// is not reset here.
    /// </summary>
    void OnDisable () {
        ClearData ();
        if (sp != null && sp.onFinished != null) {
            sp.onFinished -= StartAutoScroll;
            sp = null;
        }
        CancelInvoke ("DoAutoScroll");
    }

}
