/*
 * Runs the collection scene. Start repairs the user's team lists, builds the collection scroll
 * view and posts an enter_collection analytics event. Each of the team, sell and collection tab
 * buttons shows the loading spinner and waits 0.2 s in a coroutine. It then swaps the board shown
 * under panel2DTransform, resizes the shared scroll panel and restyles all three tabs before
 * hiding the spinner. At most one of the team and sell boards exists at a time. On quit, team
 * slots that no longer hold pets are refilled with random unused pets, and the custom data is
 * saved.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN.Core.Analytics;
using LORVINOR.Base;

public class CollectionSceneController : MonoBehaviour {
    public Transform panel2DTransform;
    public GameObject collectionScrollPrefab;
    private GameObject collectionObj;

    public GameObject teamManageBoardPrefab;
    private GameObject teamManageBoardObj;

    public GameObject sellManageBoardPrefab;
    private GameObject sellManageBoardObj;

    public UISprite teamButtonBGImage;
    public UISprite sellButtonBGImage;
    public UISprite collectionButtonBGImage;

    public UILabel teamTabLabel;
    public UILabel sellTabLabel;
    public UILabel collectionTabLabel;

    private Vector3 smallCollectionScrollViewSize = Vector3.zero;
    private Vector3 smallCollectionScrollViewPosition = Vector3.zero;

	// Use this for initialization
	void Start () {
        //This is for back navigator page of LoadingScene, if there is new inventory items will be set default team.
        int zeroCount = -1;
        // zeroCount ends as the index of the last empty team, and only that team is removed. For
        // [[], [a], []] it is 2, and the empty team at index 0 stays.
        for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) {
            List<object> _basicIDs = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
            if (_basicIDs.Count == 0) {
                zeroCount = i;
            }
        }

        if (zeroCount >= 0) {
            Singleton<UserCustomData>.Instance.teamsList.RemoveAt(zeroCount);
        }

        if (Singleton<UserCustomData>.Instance.teamsList != null && Singleton<UserCustomData>.Instance.teamsList.Count > 0) {
            Dictionary<string, Entitlement> dictdata = Singleton<CollectionCore>.Instance.GetAllEntitlements();
            
            // retrunAbleTeamsListIndex follows i until mustSave is set, then stays at the team
            // holding the first unknown id. unmatchedIndex is that id's position within the team.
            int retrunAbleTeamsListIndex = 0;
            int unmatchedIndex = 0;
            bool mustSave = false;

            for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) {
                List<object> _basicIDs = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;


                if (mustSave == false) {
                    retrunAbleTeamsListIndex = i;
                }

                // Once an unknown id is found, later teams are no longer scanned, though they are
                // still padded below. So only the first unknown id across all teams is replaced.
                for (int j = 0; mustSave == false && j < _basicIDs.Count; j++) {
                    object pBasicID = _basicIDs[j];
                    unmatchedIndex = j;

                    // "yet" marks an empty slot and is never looked up. Any other id missing from
                    // the entitlements counts as unknown.
                    if ((string)pBasicID != "yet") {
                        if (dictdata.ContainsKey((string)pBasicID) == false) {
                            mustSave = true;
                            break;
                        }
                    }
                }

                // Adds at most one "yet" per team per Start, so a one-entry team becomes a
                // two-entry team. Appending at the end leaves unmatchedIndex pointing at the same
                // slot.
                if (_basicIDs.Count < 3) {
                    _basicIDs.Add("yet");
                }
            }

            //clean up the list.
            if (mustSave) {
                // For example, teams [[a, x, yet]] with x unknown give team 0 and position 1, so
                // the team becomes [a, yet, yet].
                List<object> _newDataArray = Singleton<UserCustomData>.Instance.teamsList[retrunAbleTeamsListIndex] as List<object>;  
                _newDataArray[unmatchedIndex] = "yet";
            }
        }
        
        
        AttachCollectionScrollView();
        AnalyticsManager.Instance.PostEvent("enter_collection", null);
	}

    void AttachCollectionScrollView() {
        // Parenting keeps world scale, so the prefab's local position is copied and the local
        // scale reset to 1 after attaching.
        collectionObj = Instantiate(collectionScrollPrefab) as GameObject;
        collectionObj.transform.parent = panel2DTransform;
        collectionObj.transform.localPosition = collectionScrollPrefab.transform.localPosition;
        collectionObj.transform.localScale = new Vector3(1f, 1f, 1f);

        smallCollectionScrollViewPosition = collectionObj.transform.localPosition;
        smallCollectionScrollViewSize = collectionObj.transform.localScale;
    }

    void AttachTeamCollection() {
        // Does nothing while a team board exists. Otherwise, any sell board is destroyed first, so
        // the two boards never exist together.
        if (teamManageBoardObj == null) {
            if (sellManageBoardObj != null) {
                Destroy(sellManageBoardObj);
                sellManageBoardObj = null;
            }

            teamManageBoardObj = Instantiate( teamManageBoardPrefab ) as GameObject;
            teamManageBoardObj.transform.parent = panel2DTransform;
            teamManageBoardObj.transform.localPosition = teamManageBoardPrefab.transform.localPosition;
            teamManageBoardObj.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    void AttachSellCollection() {
        // Mirrors AttachTeamCollection: a sell board replaces any team board.
        if(sellManageBoardObj == null){
            if (teamManageBoardObj != null) {
                Destroy(teamManageBoardObj);
                teamManageBoardObj = null;
            }

            sellManageBoardObj = Instantiate( sellManageBoardPrefab ) as GameObject;
            sellManageBoardObj.transform.parent = panel2DTransform;
            sellManageBoardObj.transform.localPosition = sellManageBoardPrefab.transform.localPosition;
            sellManageBoardObj.transform.localScale = new Vector3(1f , 1f, 1f);
        }
    }

    void ResizeCollectionScrollView(bool shouldSizeDown) {
    }

    public void TeamButtonPressed() {
        // The board is built only after the coroutine's 0.2 s wait. The spinner is enabled before
        // the wait and disabled at the end of the coroutine.
        Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
        StartCoroutine(LoadTeams());
    }

    IEnumerator LoadTeams() {
        yield return new WaitForSeconds(0.2f);
        AttachTeamCollection();
        // Relies on the scroll view created in Start. The panel script is found among its children
        // and set to team index 0 at half size.
        CollectionTeamScrollPanelScript collectionTScript = collectionObj.GetComponentInChildren<CollectionTeamScrollPanelScript>();
        collectionTScript.currentlyShowingTeamIndex = 0;
        collectionTScript.ResetScrollPanelForHalfSize();
        
        // Each tab method gives its own tab the same highlight: colour (0.239, 0.153, 0.043), a
        // background height of 100 against 80, a label scale of 30 against 26, and depth 10.
        collectionButtonBGImage.color = new Color( 0.137254912f,0.08627451f,0.050980393f );
        teamButtonBGImage.color = new Color(0.23921569f,0.152941182f, 0.0431372558f);
        sellButtonBGImage.color = new Color(0.137254912f,0.08627451f,0.050980393f );

        collectionButtonBGImage.transform.localScale = new Vector3(collectionButtonBGImage.transform.localScale.x, 80f, collectionButtonBGImage.transform.localScale.z);
        teamButtonBGImage.transform.localScale = new Vector3(teamButtonBGImage.transform.localScale.x, 100f, teamButtonBGImage.transform.localScale.z);
        sellButtonBGImage.transform.localScale = new Vector3(sellButtonBGImage.transform.localScale.x, 80f, sellButtonBGImage.transform.localScale.z);
        
        ///adjusting tab label sizes.
        teamTabLabel.transform.localScale = new Vector3(30f, 30f, teamTabLabel.transform.localScale.z);
        sellTabLabel.transform.localScale = new Vector3(26f, 26f, sellTabLabel.transform.localScale.z);
        collectionTabLabel.transform.localScale = new Vector3(26f, 26f, collectionTabLabel.transform.localScale.z);
        //Work around because NGUI's issue with sort order.
        collectionButtonBGImage.depth = 9;
        // The selected tab's background gets the highest depth, 10, so NGUI draws it above the
        // other two.
        teamButtonBGImage.depth = 10;
        sellButtonBGImage.depth = 4;

        Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
    }

    public void SellButtonPressed() {
        Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
        StartCoroutine(LoadSells());
    }

    IEnumerator LoadSells() {
        yield return new WaitForSeconds(0.2f);
        AttachSellCollection();
        CollectionTeamScrollPanelScript collectionTScript = collectionObj.GetComponentInChildren<CollectionTeamScrollPanelScript>();
        // The sell view sets index -1, where the team view sets 0.
        collectionTScript.currentlyShowingTeamIndex = -1;
        collectionTScript.ResetScrollPanelForHalfSize();

        // Removes any iTween component on the sell tab, so a running tween cannot keep changing it
        // after the restyle.
        Destroy(sellButtonBGImage.GetComponent<iTween>());

        collectionButtonBGImage.color = new Color( 0.105882354f,0.0627451f,0.039215688f );
        teamButtonBGImage.color = new Color( 0.13725491f,0.08627451f, 0.050980393f);
        sellButtonBGImage.color = new Color( 0.23921569f , 0.15294118f , 0.043137256f );
        
        collectionButtonBGImage.transform.localScale = new Vector3(collectionButtonBGImage.transform.localScale.x, 80f, collectionButtonBGImage.transform.localScale.z);
        teamButtonBGImage.transform.localScale = new Vector3(teamButtonBGImage.transform.localScale.x, 80f, teamButtonBGImage.transform.localScale.z);
        sellButtonBGImage.transform.localScale = new Vector3(sellButtonBGImage.transform.localScale.x, 100f, sellButtonBGImage.transform.localScale.z);
        
        ///adjusting tab label sizes.
        teamTabLabel.transform.localScale = new Vector3(26f, 26f, teamTabLabel.transform.localScale.z);
        sellTabLabel.transform.localScale = new Vector3(30f, 30f, sellTabLabel.transform.localScale.z);
        collectionTabLabel.transform.localScale = new Vector3(26f, 26f, collectionTabLabel.transform.localScale.z);
        //Work around because NGUI's issue with sort order.
        collectionButtonBGImage.depth = 9;
        teamButtonBGImage.depth = 7;
        sellButtonBGImage.depth = 10;

        Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
    }

    public void CollectionButtonPressed() {
        Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
        StartCoroutine(LoadCollections());
    }

    IEnumerator LoadCollections() {
        yield return new WaitForSeconds(0.2f);
        
        // Destroys both boards and returns the scroll panel to full size.
        // currentlyShowingTeamIndex keeps whatever value the last tab set.
        if (teamManageBoardObj != null) {
            Destroy(teamManageBoardObj);
            teamManageBoardObj = null;
        }

        if (sellManageBoardObj != null) {
            Destroy(sellManageBoardObj);
            sellManageBoardObj = null;
        }
        
        CollectionTeamScrollPanelScript collectionTScript = collectionObj.GetComponentInChildren<CollectionTeamScrollPanelScript>();
        collectionTScript.ResetScrollPanelForFullSize();
        
        collectionButtonBGImage.color = new Color( 0.23921569f , 0.152941182f, 0.0431372558f );
        teamButtonBGImage.color = new Color( 0.13725491f,0.08627451f,0.050980393f );
        sellButtonBGImage.color =new Color( 0.105882354f,0.0627451f, 0.039215688f);

        collectionButtonBGImage.transform.localScale = new Vector3(collectionButtonBGImage.transform.localScale.x, 100f, collectionButtonBGImage.transform.localScale.z);
        teamButtonBGImage.transform.localScale = new Vector3(teamButtonBGImage.transform.localScale.x, 80f, teamButtonBGImage.transform.localScale.z);
        sellButtonBGImage.transform.localScale = new Vector3(sellButtonBGImage.transform.localScale.x, 80f, sellButtonBGImage.transform.localScale.z);
        
        ///adjusting tab label sizes.
        teamTabLabel.transform.localScale = new Vector3(26f, 26f, teamTabLabel.transform.localScale.z);
        sellTabLabel.transform.localScale = new Vector3(26f, 26f, sellTabLabel.transform.localScale.z);
        collectionTabLabel.transform.localScale = new Vector3(30f, 30f, collectionTabLabel.transform.localScale.z);
        //Work around because NGUI's issue with sort order.
        collectionButtonBGImage.depth = 10;
        teamButtonBGImage.depth = 7;
        sellButtonBGImage.depth = 4;

        Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
    }

    public GameObject GetTeamMenagerBoardObject() {
        // Returns null whenever the team board is not shown, because the other tabs destroy it and
        // clear the field.
        return this.teamManageBoardObj;
    }

    void OnApplicationQuit() {
        //This section is for old players who has pets taken out in team.
        for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) {
            List<object> _basicIDs = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
            
            // Counts empty slots. Any id whose asset exists but is not a Pets asset is turned into
            // "yet" and counted. Ids with no entitlement or no asset info stay as they are and are
            // not counted.
            int detectedYetCount = 0;
            for (int j = 0; j < _basicIDs.Count; j++) {
                if (_basicIDs[j].Equals("yet")) {
                    detectedYetCount += 1;
                } else {
                    //cheking exiting entitlement is changed to one of Pets.
                    Entitlement ent = Singleton<CollectionCore>.Instance.GetEntitlementById(_basicIDs[j].ToString());
                    if (ent != null) {
                        AssetInfo asset = Singleton<CollectionCore>.Instance.GetAssetInfoByName(ent.AssetName);
                        if (asset != null) {
                            if (asset.asset.AssetType.Equals("Pets") == false) {
                                _basicIDs[j] = "yet";
                                detectedYetCount += 1;
                            }
                        }
                    }
                }
            }
            
        
            if (detectedYetCount != 0) {
                // Refills a team only when one or two slots are "yet". Teams with none, or with
                // three or more, are left as they are.
                if (detectedYetCount < 3) {
                    Dictionary<string, Entitlement> entitlementDict = Singleton<CollectionCore>.Instance.GetAllEntitlements();
                    // A separate key list is pruned, so the dictionary is not modified while it is
                    // being enumerated.
                    List<string> entitlementKeyList = new List<string>(entitlementDict.Keys);
                    
                    foreach(KeyValuePair<string, Entitlement> entitlementPair in entitlementDict) {
                        AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlementPair.Value.AssetName);
                        if (aInfo == null || aInfo.asset.AssetType.Equals("Pets") == false) {
                            //remove entitlement which is not pet.
                            entitlementKeyList.Remove(entitlementPair.Key);
                        }
                    }
                    

                    // Ids already in the team are removed from the pool, so no pet is picked twice
                    // for the same team.
                    foreach (object basicID in _basicIDs) {
                        string id = basicID.ToString();
                        if (id.Equals("yet") == false) {
                            //remove entitlement which is already in the team.
                            entitlementKeyList.Remove(id);
                        }
                    }

                    // For example, [p1, i1, yet] with i1 not a pet became [p1, yet, yet]. The pool
                    // is every pet id except p1, and two random picks fill the two slots. Each
                    // pick is removed from the pool, so the two differ.
                    for (int j = 0; j < _basicIDs.Count; j++) {
                        string _id = _basicIDs[j].ToString();
                        if (_id.Equals("yet") && entitlementKeyList.Count > 0) {
                            // Once the pool is empty, the remaining slots stay "yet".
                            int random = UnityEngine.Random.Range(0, entitlementKeyList.Count);
                            string _selectedItemId = entitlementKeyList[random];
                            _basicIDs[j] = _selectedItemId;
                            entitlementKeyList.Remove(_selectedItemId);
                        }
                    }
                }
            }
        }
        // Saves on every quit, whether or not any team changed.
        Singleton<UserCore>.Instance.UpdateCustomData(true);
    }

    void OnDestroy() {
        collectionScrollPrefab = null;
        teamManageBoardPrefab = null;
        sellManageBoardPrefab = null;

        teamButtonBGImage = null;
        sellButtonBGImage = null;
        collectionButtonBGImage = null;

        // Asks Unity to unload assets that are no longer referenced, such as the prefabs whose
        // references were just cleared.
        Resources.UnloadUnusedAssets();
    }
}
