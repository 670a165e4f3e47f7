/*
 * Drives one cell of the pet collection grid. It shows pet info for an owned entitlement or a
 * catalogue asset, greys the cell when the pet is in the shown team or listed for sale, and opens
 * a detail view on tap. As the extra-space cell it sells extra inventory slots for gems. Selection
 * is rechecked when SetEntitlement runs and on each CheckIfScrollViewPetIsSelectedInTeam message,
 * which is subscribed in Start and removed in OnDestroy. A purchase runs in three steps:
 * LoadDetailView shows a confirmation naming ExtraSpaceConfirmed as its callback, that method
 * debits gems, and then either OnRefreshOneBalance raises the limit or DebitedFailed shows an
 * alert.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionCellButtonScript : MonoBehaviour {

	/// <summary>
	/// Stays null unless SetEntitlement supplies one; CheckIfthisPetIsSelected and the reaction
	/// handler treat null as a cell with no pet.
	/// </summary>
	public FENREREN.Collections.Entitlement entitlement;
	public UISprite petIcon;
	private Vector2 petIconOriginScale;

	public GameObject detailViewPrefab;
	private GameObject detailViewObj;

	/// <summary>
	/// Written by the reaction handler: true while a dragged copy exists, and it blocks the detail
	/// view.
	/// </summary>
	public bool isButtonCopied;

	public bool isExtraSpaceButton;

	public GameObject petInfoObject;
	private GameObject aPetInfoObj;

	private Camera pet3DCamera;

	// Use this for initialization
	void Start () {
		Messenger<int>.AddListener("CheckIfScrollViewPetIsSelectedInTeam", CheckIfthisPetIsSelected);
	}

	public void SetEntitlement(FENREREN.Collections.Entitlement _entitlement,int _currentlyShowingTeamIndex, Dictionary<string,UIAtlas> _spriteAtlasDict,Camera _pet3DCamera){	
		
		pet3DCamera = _pet3DCamera;
		entitlement =_entitlement;

		// The entitlement must already be stored here, because the selection check reads it.
		CheckIfthisPetIsSelected(_currentlyShowingTeamIndex);

        aPetInfoObj = NGUITools.AddChild(gameObject, petInfoObject);

		aPetInfoObj.transform.parent = gameObject.transform;
		// Local scale is first copied from the prefab and is only set to one after SetPetInfo has
		// run.
		aPetInfoObj.transform.localPosition = new Vector3(0,0,-100);
		aPetInfoObj.transform.localScale = petInfoObject.transform.localScale;
		aPetInfoObj.layer = gameObject.layer;
		Transform[] allChildren1 = aPetInfoObj.GetComponentsInChildren<Transform>();
		foreach (Transform child1 in allChildren1) {
			child1.gameObject.layer = gameObject.layer;
		}
		aPetInfoObj.GetComponent<PetInfoContainerScript>().SetPetInfo(entitlement,  true, _spriteAtlasDict);
		aPetInfoObj.transform.localScale = Vector3.one;
		
	}

	public void SetButtonForExtraSpace(){

        // Below the maximum the cell becomes the extra-space cell; at the maximum it is left as is
        // and LoadDetailView treats it as a normal cell.
        if (LORVINOR.Base.Singleton<UserCustomData>.Instance.petInventorySpace < LORVINOR.Base.Singleton<UserCustomData>.Instance.maxPetInventorySpace)
        {
            isExtraSpaceButton = true;
            petIcon.transform.localScale = new Vector3(154, 154, 1);
            petIcon.transform.localPosition = new Vector3(0,0,-2);
            petIcon.alpha = 1.0f;
            petIcon.gameObject.SetActive(true);
            GetComponent<ButtonAnimationAndFunctionCallHandler>().doInitAnimation = true;
            GetComponent<ButtonAnimationAndFunctionCallHandler>().shouldRepeatAnimation = true;
            GetComponent<ButtonAnimationAndFunctionCallHandler>().repeatDelay = 2.0f;
        }		
	}

	public void SetAssetInfo(AssetInfo _AssetInfo, Dictionary<string,UIAtlas> _spriteAtlasDict){
		CollectionCellButtonReactionHandler handler = GetComponent<CollectionCellButtonReactionHandler>();
		// Removing the reaction handler means catalogue asset cells never produce a dragged copy;
		// Unity destroys the component at the end of the frame.
		if(handler != null){ Destroy(handler); }

		AssetInfo assetInfo = _AssetInfo;

		aPetInfoObj = (GameObject)Instantiate(petInfoObject);
		aPetInfoObj.transform.parent = gameObject.transform;
		aPetInfoObj.transform.localPosition = new Vector3(0,0,-100);
		aPetInfoObj.transform.localScale = petInfoObject.transform.localScale;
		aPetInfoObj.layer = gameObject.layer;
		// Unlike SetEntitlement, this includes inactive children when setting layers.
		Transform[] allChildren1 = aPetInfoObj.GetComponentsInChildren<Transform>(true);
		foreach (Transform child1 in allChildren1) {
			child1.gameObject.layer = gameObject.layer;
		}
		aPetInfoObj.GetComponent<PetInfoContainerScript>().SetPetInfo(assetInfo, true, true, _spriteAtlasDict);
		aPetInfoObj.transform.localScale = Vector3.one;
	}

	public void LoadDetailView(){
        if (!isExtraSpaceButton)
        {
			// A detail view opens only when no copy is being dragged and pet info has been built
			// by SetEntitlement or SetAssetInfo.
			if (isButtonCopied == false && aPetInfoObj != null && aPetInfoObj.GetComponent<PetInfoContainerScript>() != null)
			{
				// An active object named Panel must exist to parent the view.
				var parentTransform = GameObject.Find("Panel").transform;
				
				detailViewObj = (GameObject)Instantiate(detailViewPrefab);
				detailViewObj.name = "CollectionDetailView";
				detailViewObj.transform.parent = parentTransform;
				detailViewObj.transform.localScale = Vector3.one;
				detailViewObj.transform.localPosition = detailViewPrefab.transform.localPosition;
				
				var detailViewController = detailViewObj.GetComponent<CollectionDetailController>();
				detailViewController.SetUpPetInfo(aPetInfoObj.GetComponent<PetInfoContainerScript>().aPet);
			}
        }
        else
        {
            Debug.LogError("Show adding extra space store.");
            // Both config values are strings parsed here; a missing or non-numeric value makes
            // Parse throw. With a count of "5" and a value of "2.5" the price shown is "12.5".
            float gemPerSpace = float.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("extra_space_value", null));
            int spaceToAdd = int.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("extra_space_count", null));
            StoreConfirmController.ShowExtraSpaceConfirmation(null, "icon_gem", "gems", (spaceToAdd * gemPerSpace).ToString(), null, "space_plus", "spaces", spaceToAdd.ToString(), gameObject, "ExtraSpaceConfirmed");
        }
	}

    private void ExtraSpaceConfirmed()
    {
		LORVINOR.Base.Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
		float gemPerSpace = float.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("extra_space_value", null));
        int spaceToAdd = int.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("extra_space_count", null));
        // The cast truncates toward zero, so 5 spaces at 2.5 gems debit 12.
        int gemCost = (int)(spaceToAdd * gemPerSpace);

        // Whichever handler runs removes both, so neither stays subscribed for a later balance change.
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += OnRefreshOneBalance;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnDebitedFailed += DebitedFailed;
        // The handlers are attached before the debit call, so a result raised during DebitCurrency
        // is still received.
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.DebitCurrency("Gem", gemCost);
    }

    private void DebitedFailed(FENREREN.Core.FENRERENError error)
    {
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnDebitedFailed -= DebitedFailed;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= OnRefreshOneBalance;
		LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
		// Each message is checked on its own: a message matching neither phrase shows nothing, and
		// several matching messages each show an alert.
		if (error.Messages != null)
		{
			foreach (string msg in error.Messages)
			{
				if (msg != null && (msg.Contains("lower bound") || msg.Contains("Failed Bound Constraint")))
				{
					LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_GACHA_NEED_GEMS"), LORVINOR.Services.AlertSizeType.MID);
				}
				else if (msg != null && msg.Contains("host"))
				{
					LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_INTERNET_REQUIRED"), LORVINOR.Services.AlertSizeType.MID);
				}
			}
		}
		else
		{
			LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_INTERNET_REQUIRED"), LORVINOR.Services.AlertSizeType.MID);
		}
    }

    /// <summary>
    /// The currency name and balance are not checked; any balance refresh raised while subscribed
    /// counts as a successful purchase.
    /// </summary>
    private void OnRefreshOneBalance(string currencyName, int balance)
    {
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= OnRefreshOneBalance;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnDebitedFailed -= DebitedFailed;
        int spaceToAdd = int.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("extra_space_count", null));
        LORVINOR.Base.Singleton<UserCustomData>.Instance.IncreasePetInventoryLimit(spaceToAdd, true);
        Messenger.Broadcast("ClearCollectionScrollData");

		LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
    }

	public void CheckIfthisPetIsSelected(int teamIndex){

        // Resetting to white first clears grey left over from an earlier team.
        petIcon.color = Color.white;
		// The extra-space cell holds no pet.
		if (entitlement == null) return;
		
		//show a gray background if it's the pet is currently selected;
		CollectionCellButtonReactionHandler aCollectionCellButtonReactionHandler = GetComponent<CollectionCellButtonReactionHandler>();
		if (aCollectionCellButtonReactionHandler != null){
			// All indicators are cleared before the current team's membership is checked again.
			aCollectionCellButtonReactionHandler.SetPetSelected(false,pet3DCamera,0,false);
			
			// A non-negative teamIndex must be below teamsList.Count, or the indexer throws.
			if(LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList != null && LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList.Count > 0 && teamIndex >= 0){
				List<object> currentTeamList = LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList[teamIndex] as List<object>;
				foreach (object petId in currentTeamList){
					
					if(entitlement.Id != null && entitlement.Id.Equals(petId.ToString()))
                    {
                        petIcon.color = Color.grey;
						aCollectionCellButtonReactionHandler.SetPetSelected(true,pet3DCamera,teamIndex,false);		
					}
				}
			}
		}

        // A negative teamIndex is the selling mode, which checks every team and the sell board.
        if (teamIndex < 0)
        {
            GameObject sellingBoard = GameObject.Find("SellManagementBoard(Clone)");
            if(sellingBoard != null)
            {
                // teamsList is read here without the null check used above, so it must exist
                // whenever the sell board is present.
                var count = LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList.Count;

                for (int i = 0; i < count; ++i )
                {
                    List<object> currentTeamList = LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
                    foreach (object petId in currentTeamList)
                    {
                        
                        // Unlike the check above, the cast here requires each id to be a string,
                        // or it throws.
                        if (entitlement.Id != null && entitlement.Id.Equals((string ) petId))
                        {
                            petIcon.color = Color.gray;
                            // Passing true keeps indicators lit by earlier teams in this loop.
                            aCollectionCellButtonReactionHandler.SetPetSelected(true,pet3DCamera,i,true);
                        }
                        
                    }
                }

                var board = sellingBoard.GetComponent<SellManagerBoardScript>();
                if (board.sellingEntitlementList.Exists(item => item.Id == entitlement.Id))
                {
                    petIcon.color = Color.gray;
                    // With the default false, all team indicators are cleared again: a pet in team
                    // 1 that is also listed for sale ends with only the sell indicator lit when
                    // teamIndex is -1.
                    aCollectionCellButtonReactionHandler.SetPetSelected(true, pet3DCamera, teamIndex);
                }
            }
        }
	}

	void OnDestroy(){
		petIcon = null;
		detailViewPrefab = null;
		petInfoObject = null;
		// Removing the listener stops later broadcasts from reaching this destroyed cell.
		Messenger<int>.RemoveListener("CheckIfScrollViewPetIsSelectedInTeam", CheckIfthisPetIsSelected);
	}
}
