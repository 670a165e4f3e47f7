/*
 * Fetches all gachas when the scene starts and keeps only the enabled ones. It records the first
 * input id of the one named testgacha as the SKU before asking the scroll panel to build its view;
 * on an error it only logs and turns the spinner off.
 */
using System.Collections.Generic;
using FENREREN.Gachas;
using FENREREN.Core;
using UnityEngine;
using LORVINOR.Base;

public class GachaController : MonoBehaviour {


	private const string gachaName = "testgacha";
    
    private List<string> gachaEntitlementIds;

    public GachaScrollPanelScript aGachaScrollPanelScript;
    public GachaDetailScript aGachaDetailScript;
    private string gachaInputSku = string.Empty;

    void Start () {
        // The SKU field starts empty, so the fetch always runs on the first Start.
        if (string.IsNullOrEmpty(gachaInputSku))
        {
            LoadingSpinner.Instance.EnableLoadingSpinner (string.Empty, true);
            Gacha.GetAll (delegate (List<Gacha> gachaList, FENRERENError error) {
                if (error == null) {
                    // Removes every disabled draw from the list.
                    gachaList.RemoveAll((item) => { return !item.Enable;});
                    // If more than one enabled gacha has that name, the last one's id wins; if
                    // none does, the SKU stays empty.
                    for (int i = 0; i < gachaList.Count; i ++)
                    {
                        if (gachaList [i].Name == gachaName)
                        {
                            gachaInputSku = gachaList [i].GachaInputIds[0];
                        }
                    }

                    DLog.Log ("Gacha sku " + gachaInputSku, DLogColor.YELLOW);
                    if (aGachaScrollPanelScript != null)
                    {
                        aGachaScrollPanelScript.SetUpGachaScrollView ();
                    }
            
                } else {
                    DLog.Log ("Gacha ERROR " + error, DLogColor.MAGENTA);
                    LoadingSpinner.Instance.DisableLoadingSpinner ();
                }

            });
        }
        // Posted at once, without waiting for the fetch to finish.
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent ("enter_gacha", null);
    }
    
    void OnDestroy () {
        aGachaScrollPanelScript = null;
        aGachaDetailScript = null;
        // Unused assets will be unloaded after leaving the scene.
        Resources.UnloadUnusedAssets ();
    }
}
