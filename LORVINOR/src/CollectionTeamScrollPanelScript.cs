/*
 * Drives a scrolling grid of pet cards, four per row, in two modes. In full mode it lists every
 * active catalogue pet asset; in half mode it lists the player's owned pet entitlements, next to a
 * team board. Data arrives from CollectionCore, is filtered by affinity and sorted by a stat, then
 * handed row by row to cells through SetUpCell. Messenger events, team board callbacks and filter
 * buttons all rebuild the lists. The chosen toggle, order and affinity are read from
 * CustomPlayerPrefs in Start and written back in OnDestroy. A gem purchase can also raise the pet
 * inventory limit.
 */
using System;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN.Core;
using LORVINOR.Base;
using LORVINOR.Services;
using UnityEngine;

/// <summary>
/// Collection scroll panel script.
/// </summary>
public class CollectionTeamScrollPanelScript : ScrollPanel
{
	/// <summary>
	/// Labels showing the current stat toggle and affinity filter; the affinity label is also
	/// tinted by ResetAffinityButtonColor.
	/// </summary>
	public UILabel toggleLabel;
	public UILabel affinityLabel;

	// toggle type
	private TOGGLETYPE toggleType;

	// order type
	private ORDERTYPE orderType;

	// affinity type
	private AFFINITYTYPE affinityType;

	// asset list
	private List<AssetInfo> assetInfoList = new List<AssetInfo> ();

	// entitlement list
	private List<Entitlement> entitlementList = new List<Entitlement> ();

	// tmp entitlement list
	private List<Entitlement> tmpEntitlementList = new List<Entitlement> ();

	// asset info dictionary
	private Dictionary<string, AssetInfo> assetInfoDictionary;

	// entitlements dictionary
	private Dictionary<string, Entitlement> entitlementsDictionary;

	// the sprite atlas dictionary key: atlas Name value: Atlas
	private Dictionary<string, UIAtlas> spriteAtlasDict = new Dictionary<string, UIAtlas>(); 

	/// <summary>
	/// Camera position, orthographic size and viewport for each mode, applied by
	/// ResetScrollPanelForHalfSize and ResetScrollPanelForFullSize.
	/// </summary>
	public Camera scrollCamera;
	public Vector3 halfCameraPosition;
	public float halfCameraSize;
	public Rect halfCameraViewport;
	public Vector3 fullCameraPosition;
	public float fullCameraSize;
	public Rect fullCameraViewport;

	/// <summary>
	/// Panel origin and clip range used in full mode, plus grid offsets whose difference shifts row
	/// positions in SetUpScrollViewSetting.
	/// </summary>
	public Vector3 fullSizeOriginPos = Vector3.zero;
	public Vector4 fullSizeOriginClipRange = Vector4.zero;
	public Vector3 gridPosHalf = Vector3.zero;
	public Vector3 gridPosFull = Vector3.zero;

	/// <summary>
	/// Owned pet count against inventory space, filled by EntitlementCounterHandle.
	/// </summary>
	public GameObject entitlementCounterContainer;
	public UILabel entitlementCounterLabel;
	public UILabel entitlementTotalLabel;
	public GameObject addMoreSpaceButton;

	/// <summary>
	/// True means half mode (owned entitlements, entitlementList); false means full mode (catalogue
	/// assets, assetInfoList). Start switches it to false before any list is built.
	/// </summary>
	private bool resizeToHalf = true;

	private GameObject teamManagerBoardObj;
	/// <summary>
	/// Team index passed to each cell and used by OnAutoConfigTeam; stays -1 until the team board
	/// reports a selection.
	/// </summary>
	public int currentlyShowingTeamIndex  = -1;

	public GameObject upperCover;
	public GameObject lowerCover;

	public GameObject pet3DPivotsParent;
	public Camera pet3dCamera;

	/// <summary>
	/// Set by ReloadData in full mode so the next entitlement load rebuilds the full asset view
	/// instead of the entitlement list.
	/// </summary>
	private bool isLoadingAllAssets = false;

	/// <summary>
	/// Restores the saved filter state before the first build, because ResetScrollPanelForFullSize
	/// sorts with these values right away.
	/// </summary>
	private void Start(){

		// get toggle & order data
		this.toggleType = (TOGGLETYPE)CustomPlayerPrefs.CollectionToggle;
		this.orderType = (ORDERTYPE)CustomPlayerPrefs.CollectionOrder;
		this.affinityType = (AFFINITYTYPE)CustomPlayerPrefs.CollectionAffinity;		
		this.toggleLabel.text = GetStringForToggleType(this.toggleType);
		this.affinityLabel.text = GetStringForAffinityType(this.affinityType);
		ResetAffinityButtonColor (this.affinityType);

		ResetScrollPanelForFullSize ();

		Messenger.AddListener("OnRemovedEntitlement", HandleOnRemovedEntitlement);
		Messenger.AddListener("ClearCollectionScrollData", RefreshData);
		Messenger.AddListener("ReloadCollectionData", ReloadData);

		// Tries atlases numbered 1 to 9; names that fail to load are left out of the dictionary
		// passed to cells.
		for(int i=1; i<10; i++){
			string atlasName = "pet_collectionatlas" + i;
			UIAtlas atlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas> ("Sprite", atlasName);
			if (atlas != null) {
				spriteAtlasDict [atlasName] = atlas;
			}
		}
	}

	/// <summary>
	/// Makes a deep copy by a binary serialize and deserialize round trip through memory, so the
	/// Entitlement graph must be serializable or Serialize throws.
	/// </summary>
	public static Entitlement CloneEntitlement(Entitlement origin){
		var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter ();
		var ms = new System.IO.MemoryStream ();
		bf.Serialize (ms, origin);
		ms.Position = 0;
		return (Entitlement)bf.Deserialize (ms);
	}

	/// <summary>
	/// Full-mode build: fetches the asset dictionary, drops hidden pets, sorts into assetInfoList,
	/// updates the counter and shows the rows.
	/// </summary>
	public void HandleOnLoadAllAssets() {
		ClearData ();
		this.assetInfoDictionary = CollectionCore.Instance.GetAssetInfoDict ();

		// Keys are gathered first and removed after the loop, because a Dictionary cannot be
		// changed while it is being enumerated.
		List<string> removedKeysForHidePets = new List<string>();

		foreach(var item in assetInfoDictionary){
			if (item.Value.asset.ContainsCustom("active")) {
				string activeString = item.Value.asset.GetCustom ("active").ToString();
				// Only an "active" value of exactly "0" hides a pet; assets without that custom
				// key stay listed.
				if (activeString.Equals ("0")) {
					removedKeysForHidePets.Add (item.Key);
				}
			}
		}

		foreach(var removedKey in removedKeysForHidePets){
			this.assetInfoDictionary.Remove (removedKey);
		}

		SortByToggle (this.toggleType, this.affinityType);
	
		EntitlementCounterHandle ();

		// Four cards per row, rounded up: 10 assets give ceil(2.5) = 3 rows.
		int showCount = Mathf.CeilToInt(this.assetInfoList.Count / 4f);
		Show (showCount);
		Show3DPets ();
	}

	/// <summary>
	/// Callback for CollectionCore.OnLoadAllEntitlements. It rebuilds the half-mode entitlement
	/// list and hooks the team board's events.
	/// </summary>
	public void HandleOnLoadAllEntitlements() {
		// Unsubscribes at once, so each RefreshEntitlements call set up by ReloadData triggers
		// this handler only once.
		CollectionCore.Instance.OnLoadAllEntitlements	-= HandleOnLoadAllEntitlements;

		UserCustomData.Instance.UpdateUnlockedAssetInfoNames (true);

		// A reload started in full mode ends here and rebuilds the asset view; the entitlement
		// list is not built.
		if (isLoadingAllAssets) {
			isLoadingAllAssets = false;
			ResetScrollPanelForFullSize ();
			LoadingSpinner.Instance.DisableLoadingSpinner ();
			return;
		}

		remove3DPets ();
		Messenger.Broadcast ("OnRemoveEntitlementFromDetailView", MessengerMode.DONT_REQUIRE_LISTENER);
		this.entitlementsDictionary = CollectionCore.Instance.GetAllEntitlements ();

		SortByToggle (this.toggleType, this.affinityType);

		// A null entry is appended as an extra slot in half mode while space does not exceed the
		// maximum. SetUpCell passes it on to the cell, and OnAutoConfigTeam skips it.
		object emptyEntitlement = null;
		if (resizeToHalf && UserCustomData.Instance.petInventorySpace <= UserCustomData.Instance.maxPetInventorySpace) {
			this.entitlementList.Add ((Entitlement)emptyEntitlement);
		}

		EntitlementCounterHandle ();

		int showCount = Mathf.CeilToInt(this.entitlementList.Count / 4f);
		Show (showCount);

		LoadingSpinner.Instance.DisableLoadingSpinner ();

		GameObject controller = GameObject.Find ("CollectionSceneController");
		if (controller != null) {
			CollectionSceneController con = controller.GetComponent<CollectionSceneController> ();
			if (con != null) {				
				teamManagerBoardObj = con.GetTeamMenagerBoardObject ();
				if (teamManagerBoardObj != null) {
					TeamManagerScrollPanel teamScrollPanel = teamManagerBoardObj.GetComponentInChildren<TeamManagerScrollPanel> ();
					if (teamScrollPanel != null) {
						// Removing before adding keeps a single subscription even though this
						// handler runs on every reload.
						teamScrollPanel.OnTeamSelected -= OnTeamSelected;
						teamScrollPanel.OnAutoConfigTeam -= OnAutoConfigTeam;
						teamScrollPanel.OnTeamSelected += OnTeamSelected;
						teamScrollPanel.OnAutoConfigTeam += OnAutoConfigTeam;
					}
				}
			}
		}
	}


	/// <summary>
	/// Counts only entitlements whose asset category is "Pets" and shows them against
	/// petInventorySpace. Entitlements whose asset cannot be found are not counted.
	/// </summary>
	private void EntitlementCounterHandle() {

		Dictionary<string, Entitlement> entitlementsIncludeBooster = CollectionCore.Instance.GetAllEntitlements ();

		List<Entitlement> entitlementut = new List<Entitlement> ();

		// get all pet only entitlment
		foreach(var item in entitlementsIncludeBooster.Values){
			entitlementut.Add(item);
		}

		List<Entitlement> petEntitlement = new List<Entitlement> ();

		foreach(var item in entitlementut){
			AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName (item.AssetName);
			if (assetInfo != null && assetInfo.assetCategory.Equals("Pets")) {
				petEntitlement.Add (item);
			}
		}

		int count = petEntitlement.Count;

		// Green by default, red once the count exceeds the space: 32 pets with space 30 shows a
		// red "32" and "/30".
		this.entitlementCounterLabel.color = new Color(143f/255f, 194f/255f, 7f/255f);
		if (count > UserCustomData.Instance.petInventorySpace) {
			this.entitlementCounterLabel.color = new Color(246f/255f, 54f/255f, 54f/255f);
		}

		this.entitlementCounterLabel.text = count.ToString ();

		this.entitlementTotalLabel.text = "/" +  UserCustomData.Instance.petInventorySpace.ToString();
	}

	public void HandleOnRemovedEntitlement() {
		ReloadData ();
	}

	/// <summary>
	/// Both branches show the spinner and request fresh entitlements; only the isLoadingAllAssets
	/// flag differs, and it decides which view HandleOnLoadAllEntitlements rebuilds.
	/// </summary>
	public void ReloadData() {
		ClearData ();
		if (!this.resizeToHalf) {
			isLoadingAllAssets = true;
			LoadingSpinner.Instance.EnableLoadingSpinner (string.Empty, true);
			CollectionCore.Instance.OnLoadAllEntitlements	+= HandleOnLoadAllEntitlements;
			CollectionCore.Instance.RefreshEntitlements ();
		} else {
			isLoadingAllAssets = false;
			LoadingSpinner.Instance.EnableLoadingSpinner (string.Empty, true);
			CollectionCore.Instance.OnLoadAllEntitlements	+= HandleOnLoadAllEntitlements;
			CollectionCore.Instance.RefreshEntitlements ();
		}

	}

	/// <summary>
	/// Sets up cell.
	/// </summary>
	/// <param name="currentIndex">Current index.</param>
	/// <param name="_aCell">A cell.</param>
	public override void SetUpCell (int currentIndex, GameObject _aCell)
	{
		// Row currentIndex takes list items from currentIndex*4 up to, but not including,
		// min(currentIndex*4+4, Count). Half mode is checked first, so entitlementList wins when
		// both lists hold items.
		if (this.entitlementList.Count > 0) {
			CollectoinCellScript bootCellScript = _aCell.GetComponent<CollectoinCellScript> ();

			List<Entitlement> helperList = new List<Entitlement> ();
			int startIndex = currentIndex * 4;
			// The second bound reduces to Count: with 10 items, row 2 covers indices 8 and 9.
			for (int i = startIndex, end = Mathf.Min (currentIndex * 4 + 4, currentIndex * 4 + this.entitlementList.Count - currentIndex * 4); i < end; i++) {
				helperList.Add(entitlementList[i]);
			}

			bootCellScript.SetUpButtons (helperList, currentlyShowingTeamIndex, spriteAtlasDict,pet3dCamera);
		}else if(this.assetInfoList.Count > 0){
			CollectoinCellScript bootCellScript = _aCell.GetComponent<CollectoinCellScript> ();

			List<AssetInfo> helperList = new List<AssetInfo>();
			int startIndex = currentIndex * 4;
			for (int i = startIndex, end = Mathf.Min (currentIndex * 4 + 4, currentIndex * 4 + this.assetInfoList.Count - currentIndex * 4); i < end; i++) {
				helperList.Add(assetInfoList[i]);
			}

			bootCellScript.SetUpButtonsForAsset (helperList, spriteAtlasDict);
		}

		// disable spring
		GetComponent<UIDraggablePanel>().DisableSpring();
	}

	/// <summary>
	/// clear data
	/// </summary>
	public override void ClearData()
	{
		base.ClearData();
	}

	/// <summary>
	/// Rebuilds the current mode's view: full mode reruns the whole full-size reset, while half
	/// mode rebuilds from the entitlements already loaded without asking CollectionCore again.
	/// </summary>
	private void RefreshData() {
		if (!this.resizeToHalf) {
			ResetScrollPanelForFullSize ();
		} else {
			ClearData ();
			HandleOnLoadAllEntitlements ();
		}
	}

	/// <summary>
	/// Sets up the scroll view setting.
	/// </summary>
	public override void SetUpScrollViewSetting()
	{
		// Restores the panel position and clip range for the current mode. In full mode it also
		// shifts the grid rows when the panel sits exactly at its full-size origin.
		Vector3 pos = this.originalLocalPosition;
		Vector4 clipRange = this.originalClipRange;
		Vector3 gridPos = this.gridPosHalf;

		if (!resizeToHalf) {
			pos = this.fullSizeOriginPos;
			clipRange = this.fullSizeOriginClipRange;
		}

		bool resize = false;

		if (this.resizeToHalf) {
			// The distance between the clip centre and the panel's local y equals the mode's
			// origin offset only when the panel has not been scrolled.
			if (Mathf.Abs (this._panel.clipRange.y - this.transform.localPosition.y) == Mathf.Abs(this.originalLocalPosition.y)) {
				gridPos = this.gridPosHalf - this.gridPosFull;
			} 
		} else {
			if (Mathf.Abs (this._panel.clipRange.y - this.transform.localPosition.y) == Mathf.Abs(this.fullSizeOriginPos.y)) {
				resize = true;
				gridPos = this.gridPosFull - this.gridPosHalf;
			}
		}

		this.transform.localPosition = pos;
		this._panel.clipRange = clipRange;

		if (resize && this._grids != null && this._grids.Count > 0) {
			for (int i = 0; i < this._grids.Count; i++) {
				// Each row i moves down by (i+1) times the y offset: with an offset of -10, rows 0
				// and 1 move by -10 and -20, and x and z are set to the offset's values.
				this._grids [i].m_vPosition = new Vector3 (gridPos.x, this._grids [i].m_vPosition.y + gridPos.y * (i + 1), gridPos.z);
			}
		}
	}

	/// <summary>
	/// Moves the camera and covers for half mode and then rebuilds from the loaded entitlements
	/// through RefreshData.
	/// </summary>
	public void ResetScrollPanelForHalfSize() {
		this.scrollCamera.transform.localPosition = this.halfCameraPosition;
		this.scrollCamera.orthographicSize = this.halfCameraSize;
		this.scrollCamera.rect = this.halfCameraViewport;
		this.upperCover.transform.localPosition = new Vector3 (this.upperCover.transform.localPosition.x, 401f, this.upperCover.transform.localPosition.z);
		this.lowerCover.transform.localPosition = new Vector3 (this.lowerCover.transform.localPosition.x, -30f, this.lowerCover.transform.localPosition.z);
		this.resizeToHalf = true;
		RefreshData ();
	}

	/// <summary>
	/// resizeToHalf must be false before HandleOnLoadAllAssets runs, because SortByToggle picks the
	/// list to build from it. The view settings are applied after the rows exist.
	/// </summary>
	public void ResetScrollPanelForFullSize() {
		this.scrollCamera.transform.localPosition = this.fullCameraPosition;
		this.scrollCamera.orthographicSize = this.fullCameraSize;
		this.scrollCamera.rect = this.fullCameraViewport;
		this.upperCover.transform.localPosition = new Vector3 (this.upperCover.transform.localPosition.x, 392f, this.upperCover.transform.localPosition.z);
		this.lowerCover.transform.localPosition = new Vector3 (this.lowerCover.transform.localPosition.x, -433f, this.lowerCover.transform.localPosition.z);
		this.resizeToHalf = false;
		this.HandleOnLoadAllAssets ();
		this.SetUpScrollViewSetting ();
	}

	/// <summary>
	/// Refills the list for the current mode, then applies the affinity filter and then the stat
	/// sort, so the stat order is the one the player sees.
	/// </summary>
	public void SortByToggle(TOGGLETYPE tType, AFFINITYTYPE aType) {
		assetInfoList.Clear ();
		entitlementList.Clear();
		tmpEntitlementList.Clear ();
		if (!resizeToHalf) {
			foreach (string key in assetInfoDictionary.Keys) {		
				// Skips duplicates by asset name and keeps only assets of type "Pets".
				if (!assetInfoList.Exists (item => item.asset.Name.Equals (assetInfoDictionary[key].asset.Name)) && assetInfoDictionary [key].asset.AssetType.Equals ("Pets")) {
					assetInfoList.Add (assetInfoDictionary [key]);
				}
			}
		} else {
			foreach (string key in entitlementsDictionary.Keys) {
				// Entitlements are unique by Id and must resolve to a "Pets" asset;
				// entitlementList and tmpEntitlementList receive the same items in the same order.
				if (!entitlementList.Exists (item => item.Id.Equals (entitlementsDictionary [key].Id)) && CollectionCore.Instance.GetAssetInfoByName(entitlementsDictionary[key].AssetName) != null && CollectionCore.Instance.GetAssetInfoByName(entitlementsDictionary[key].AssetName).asset.AssetType.Equals("Pets")) {
					entitlementList.Add (entitlementsDictionary [key]);
					tmpEntitlementList.Add (entitlementsDictionary [key]);
				}
			}
		}

		// Created empty and never filled here, so the start index passed to SortEntitlement is 0
		// and the whole list is sorted.
		List<string> teamMenberEntitlementList = new List<string> ();

		// Each named affinity keeps only matching pets. Any other value keeps all of them: in full
		// mode a rarity sort, in half mode a rarity sort with no filter.
		switch (aType) {
		case AFFINITYTYPE.FIRE:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "Fire", true);
			} else {
				entitlementList = FilterEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList, "Fire");
			}
			break;
		case AFFINITYTYPE.WATER:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "Water", true);
			} else {
				entitlementList = FilterEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList, "Water");
			}
			break;
		case AFFINITYTYPE.EARTH:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "Earth", true);
			} else {
				entitlementList = FilterEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList, "Earth");
			}
			break;
		case AFFINITYTYPE.AIR:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "Air", true);
			} else {
				entitlementList = FilterEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList, "Air");
			}
			break;
		default:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "rarity", true);
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList,teamMenberEntitlementList.Count,  "rarity");
			}
			break;

		}

		// In full mode every branch but ALL also removes assets with no entitlements, because
		// shouldShowAll is false; in half mode ALL keeps the order from the affinity step.
		switch (tType) {
		case TOGGLETYPE.ALL:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "rarity",true);
			}
			break;
		case TOGGLETYPE.RARITY:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "rarity");
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList.Count, "rarity");
			}
			break;
		case TOGGLETYPE.EVOLVE:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "evolveStage");
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList.Count, "evolveStage");
			}
			break;
		case TOGGLETYPE.HP:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "maxHealth");
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList.Count, "maxHealth");
			}
			break;
		case TOGGLETYPE.ATK:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "attack");
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList,teamMenberEntitlementList.Count, "attack");
			}
			break;
		default:
			if (!this.resizeToHalf) {
				assetInfoList = FilterAssetInfo (assetInfoList, "rarity");
			} else {
				entitlementList = SortEntitlement (entitlementList, tmpEntitlementList, teamMenberEntitlementList.Count, "rarity");
			}
			break;
		}
	}

	/// <summary>
	/// A type that is not a stat name is treated as an affinity. Matching assets are kept and then
	/// sorted by rarity. The list is changed in place and returned.
	/// </summary>
	private List<AssetInfo> FilterAssetInfo(List<AssetInfo> list, string type, bool shouldShowAll = false){
		List<AssetInfo> ret = list;
		if (!shouldShowAll) {
			ret.RemoveAll (item => item.entitlementDict.Count <= 0);
		}

		if (!type.Equals ("evolveStage") && !type.Equals ("attack") && !type.Equals ("maxHealth") && !type.Equals ("rarity")) {
			List<int> removeList = new List<int> ();
			for (int i = 0; i < ret.Count; i++) {
				if (!ret [i].asset.GetCustom ("affinity").Equals (type)) {
					removeList.Add (i);
				}
			}
			// Removing from the highest index down keeps the earlier stored indices valid.
			for (int i = removeList.Count - 1; i >= 0; i--) {
				ret.RemoveAt (removeList [i]);
			}

			type = "rarity";
		}
		ret = SortAssetInfo (ret, type);				
		return ret;
	}

	/// <summary>
	/// Sorts in place by the integer custom value of the given key, breaking ties by displayTitle;
	/// every compared asset needs a value that int.Parse accepts.
	/// </summary>
	private List<AssetInfo> SortAssetInfo(List<AssetInfo> list, string type){
		List<AssetInfo> ret = list;
		ret.Sort(delegate(AssetInfo a, AssetInfo b)
			{
				int aValue = int.Parse(a.asset.GetCustom(type).ToString ());
				int bValue = int.Parse(b.asset.GetCustom(type).ToString ());

				if(aValue.CompareTo(bValue) == 0){
					string aName = a.asset.GetCustom("displayTitle").ToString ();
					string bName = b.asset.GetCustom("displayTitle").ToString ();

					// The order type flips both the value and the title comparison, so descending
					// order also reverses ties.
					if(this.orderType == ORDERTYPE.ASCENDING){
						return aName.CompareTo(bName);
					}else{
						return bName.CompareTo(aName);
					}
				}else{
					if(this.orderType == ORDERTYPE.ASCENDING){
						return aValue.CompareTo(bValue);
					}else{
						return bValue.CompareTo(aValue);
					}
				}

			});
		return ret;
	}

	/// <summary>
	/// Half-mode version of the affinity filter. It removes the same indices from both parallel
	/// lists and then sorts by rarity.
	/// </summary>
	private List<Entitlement> FilterEntitlement(List<Entitlement> _entitlementList, List<Entitlement> _tmpEntitlementList, List<string> teamMenberIdList, string type){
		List<Entitlement> ret = _entitlementList;
		List<Entitlement> tmpRet = _tmpEntitlementList;
		int count = teamMenberIdList.Count;
		if (!type.Equals ("evolveStage") && !type.Equals ("attack") && !type.Equals ("maxHealth") && !type.Equals ("rarity")) {
			List<int> removeList = new List<int> ();
			for (int i = 0; i < ret.Count; i++) {
				if (!CollectionCore.Instance.GetAssetInfoByName (ret [i].AssetName).asset.GetCustom ("affinity").Equals (type)) {
					removeList.Add (i);
				}
			}
			for (int i = removeList.Count - 1; i >= 0; i--) {
				ret.RemoveAt (removeList [i]);
				// Uses the indices found in ret, so it relies on tmpRet holding the same items in
				// the same order.
				tmpRet.RemoveAt (removeList [i]);
			}				

			// For each team member id missing after the filter, the count of leading entries kept
			// unsorted drops by one.
			foreach(string id in teamMenberIdList){
				Entitlement e = ret.Find (item => item.Id.Equals (id));
				if (e == null) {
					count -= 1;
				}
			}

			type = "rarity";
		}
		ret = SortEntitlement (ret, tmpRet, count, type);
		return ret;
	}

	/// <summary>
	/// Keeps the first startIndex entries of ret in place and sorts the rest. With 5 items and
	/// startIndex 2, ret keeps items 0 and 1, tmpRet keeps items 2 to 4, and those three are sorted
	/// and appended.
	/// </summary>
	private List<Entitlement> SortEntitlement(List<Entitlement> _entitlementList, List<Entitlement> _tmpEntitlementList, int startIndex, string type){
		List<Entitlement> ret = _entitlementList;
		List<Entitlement> tmpRet = _tmpEntitlementList;

		if (startIndex > 0) {
			tmpRet.RemoveRange (0, startIndex);
		}
			
		// Truncates ret to its leading entries; with startIndex 0 it empties ret, which is then
		// rebuilt entirely from the sorted tmpRet.
		ret.RemoveRange (startIndex, ret.Count - startIndex);
		tmpRet.Sort (delegate(Entitlement a, Entitlement b)
			{
				int aValue = int.Parse (CollectionCore.Instance.GetAssetInfoByName (a.AssetName).asset.GetCustom (type).ToString ());
				int bValue = int.Parse (CollectionCore.Instance.GetAssetInfoByName (b.AssetName).asset.GetCustom (type).ToString ());

				if (aValue.CompareTo (bValue) == 0) {
					string aName = CollectionCore.Instance.GetAssetInfoByName (a.AssetName).asset.GetCustom ("displayTitle").ToString ();
					string bName = CollectionCore.Instance.GetAssetInfoByName (b.AssetName).asset.GetCustom ("displayTitle").ToString ();

					if(this.orderType == ORDERTYPE.ASCENDING){
						return aName.CompareTo(bName);
					}else{
						return bName.CompareTo(aName);
					}
				} else {
					if(this.orderType == ORDERTYPE.ASCENDING){
						return aValue.CompareTo(bValue);
					}else{
						return bValue.CompareTo(aValue);
					}
				}
			});
		ret.AddRange (tmpRet);
		return ret;
	}

	/// <summary>
	/// param[0] "affinity" opens or closes the affinity dropdown; any other value does the same for
	/// the stat dropdown. The arrow turns to -90 degrees while its dropdown is open.
	/// </summary>
	public void ToggleButtonPressed(ButtonFunctionCallOption option){
		string _param = option.param [0];

		if (_param.Equals ("affinity")) {
			if (this.FilterButtonContainer_affinty.activeSelf) {
				this.FilterButtonContainer_affinty.SetActive (false);
				this.affinityArrow.transform.localEulerAngles = new Vector3 (0, 0, 0);
			} else {
				this.FilterButtonContainer_affinty.SetActive (true);
				this.affinityArrow.transform.localEulerAngles = new Vector3 (0, 0, -90);
			}
		} else {
			if (this.FilterButtonContainer_stat.activeSelf) {
				this.FilterButtonContainer_stat.SetActive (false);
				this.statArrow.transform.localEulerAngles = new Vector3 (0, 0, 0);
			} else {
				this.FilterButtonContainer_stat.SetActive (true);
				this.statArrow.transform.localEulerAngles = new Vector3 (0, 0, -90);
			}
		}
	}

	/// <summary>
	/// param[0] is the chosen value and param[1] says which filter it belongs to; an optional
	/// param[2] sets the order. Unknown strings map to NONE and fall into the default rarity
	/// branches.
	/// </summary>
	public void ResetFilterNow(ButtonFunctionCallOption buttonFunctionCallOptions){
		this.FilterButtonContainer_affinty.SetActive (false);
		this.FilterButtonContainer_stat.SetActive (false);
		string param = buttonFunctionCallOptions.param[0];
		string option = buttonFunctionCallOptions.param[1];

		if (option.Equals ("affinity")) {
			this.affinityType = GetAffinityTypeFromString (param);
		} else {
			this.toggleType = GetToggleTypeFromString (param);
			if (buttonFunctionCallOptions.param.Length >= 3) {
				string orderString = buttonFunctionCallOptions.param[2];
				this.orderType = GetOrderTypeFromString (orderString);
			}
		}

		this.toggleLabel.text = GetStringForToggleType(this.toggleType);
		this.affinityLabel.text = GetStringForAffinityType(this.affinityType);
		this.affinityArrow.transform.localEulerAngles = new Vector3 (0, 0, 0);
		this.statArrow.transform.localEulerAngles = new Vector3 (0, 0, 0);
		ResetAffinityButtonColor (this.affinityType);
		ClearData ();

		SortByToggle (this.toggleType, this.affinityType);

		// Same extra null slot as HandleOnLoadAllEntitlements, added after sorting so it stays
		// last.
		object emptyEntitlement = null;
		if (resizeToHalf && UserCustomData.Instance.petInventorySpace <= UserCustomData.Instance.maxPetInventorySpace) {
			this.entitlementList.Add ((Entitlement)emptyEntitlement);
		}

		int showCount = 0;
		if (!resizeToHalf) {
			showCount = Mathf.CeilToInt (this.assetInfoList.Count / 4f);
		} else {
			showCount = Mathf.CeilToInt(this.entitlementList.Count / 4f);
		}
		GetComponent<UIDraggablePanel>().DisableSpring();
		Show (showCount);
		SetUpScrollViewSetting ();
	}

	/// <summary>
	/// Tints the affinity label, outline and arrow to match the chosen affinity; ALL and NONE get
	/// the same green used by the counter.
	/// </summary>
	private void ResetAffinityButtonColor(AFFINITYTYPE _affinityType){
		Color color = new Color (0f, 0f, 0f);
		switch (_affinityType) {
		case AFFINITYTYPE.FIRE:
			color = new Color (200f/255f, 35f/255f, 35f/255f);
			break;
		case AFFINITYTYPE.WATER:
			color = new Color (41f/255f, 144f/255f, 198f/255f);
			break;
		case AFFINITYTYPE.EARTH:
			color = new Color (78f/255f, 112f/255f, 35f/255f);
			break;
		case AFFINITYTYPE.AIR:
			color = new Color (158f/255f, 110f/255f, 164f/255f);
			break;
		default:
			color = new Color(143f/255f, 194f/255f, 7f/255f);
			break;
		}
		this.affinityLabel.color = color;
		this.affinity_filter_outline.color = color;
		this.affinityArrow.color = color;
	}

	/// <summary>
	/// Flips between ascending and descending and rebuilds the view with the same filter and sort.
	/// </summary>
	private void OrderButtonPressed(){
		if (this.orderType == ORDERTYPE.ASCENDING) {
			this.orderType = ORDERTYPE.DESCENDING;
		} else {
			this.orderType = ORDERTYPE.ASCENDING;
		}
		ClearData ();

		SortByToggle (this.toggleType, this.affinityType);

		object emptyEntitlement = null;
		if (resizeToHalf && UserCustomData.Instance.petInventorySpace <= UserCustomData.Instance.maxPetInventorySpace) {
			this.entitlementList.Add ((Entitlement)emptyEntitlement);
		}

		int showCount = 0;
		if (!resizeToHalf) {
			showCount = Mathf.CeilToInt (this.assetInfoList.Count / 4f);
		} else {
			showCount = Mathf.CeilToInt(this.entitlementList.Count / 4f);
		}

		GetComponent<UIDraggablePanel>().DisableSpring();
		Show (showCount);
		SetUpScrollViewSetting ();
	}
	
	private string GetStringForToggleType(TOGGLETYPE type){
		switch (type) {
		case TOGGLETYPE.ALL:
			return Language.Get("LOC_COLLECTION_FILTER_ALL");
		case TOGGLETYPE.RARITY:
			return Language.Get("LOC_COLLECTION_FILTER_RARITY");
		case TOGGLETYPE.EVOLVE:
			return Language.Get("LOC_COLLECTION_FILTER_LEVEL");
		case TOGGLETYPE.HP:
			return Language.Get("LOC_COLLECTION_FILTER_HP");
		case TOGGLETYPE.ATK:
			return Language.Get("LOC_COLLECTION_FILTER_ATTACK");
		}
		return Language.Get("LOC_COLLECTION_FILTER_FILTER");
	}

	private string GetStringForAffinityType(AFFINITYTYPE type){
		switch (type) {
		case AFFINITYTYPE.ALL:
			return Language.Get("LOC_COLLECTION_FILTER_ALL");
		case AFFINITYTYPE.FIRE:
			return Language.Get("LOC_COLLECTION_FILTER_FIRE");
		case AFFINITYTYPE.WATER:
			return Language.Get("LOC_COLLECTION_FILTER_WATER");
		case AFFINITYTYPE.EARTH:
			return Language.Get("LOC_COLLECTION_FILTER_EARTH");
		case AFFINITYTYPE.AIR:
			return Language.Get("LOC_COLLECTION_FILTER_AIR");
		}
		return Language.Get("LOC_COLLECTION_FILTER_FILTER");
	}

	private TOGGLETYPE GetToggleTypeFromString(string name){
		switch (name) {
		case "ALL":
			return TOGGLETYPE.ALL;
		case "RARITY":
			return TOGGLETYPE.RARITY;
		case "EVOLVE":
			return TOGGLETYPE.EVOLVE;
		case "HP":
			return TOGGLETYPE.HP;
		case "ATK":
			return TOGGLETYPE.ATK;
		}
		return TOGGLETYPE.NONE;
	}

	/// <summary>
	/// Unrecognised order strings fall back to descending.
	/// </summary>
	private ORDERTYPE GetOrderTypeFromString(string name){
		switch (name) {
		case "DESCENDING":
			return ORDERTYPE.DESCENDING;
		case "ASCENDING":
			return ORDERTYPE.ASCENDING;
		}
		return ORDERTYPE.DESCENDING;
	}
	
	private AFFINITYTYPE GetAffinityTypeFromString(string name){
		switch (name) {
		case "ALL":
			return AFFINITYTYPE.ALL;
		case "FIRE":
			return AFFINITYTYPE.FIRE;
		case "WATER":
			return AFFINITYTYPE.WATER;
		case "EARTH":
			return AFFINITYTYPE.EARTH;
		case "AIR":
			return AFFINITYTYPE.AIR;
		}
		return AFFINITYTYPE.NONE;
	}

	/// <summary>
	/// Team board callback: records the team and rebuilds, so the cells receive the new index.
	/// </summary>
	public void OnTeamSelected(int selectedIndex){
		this.currentlyShowingTeamIndex = selectedIndex;
		RefreshData ();
	}

	/// <summary>
	/// Fills the team at currentlyShowingTeamIndex with random picks from the pets in
	/// entitlementList that have at least half their health. After a successful fill, selectedIndex
	/// becomes the shown team.
	/// </summary>
	private void OnAutoConfigTeam(int selectedIndex){
		List<object> currentIDs = UserCustomData.Instance.teamsList [currentlyShowingTeamIndex] as List<object>;
		// Every slot is first reset to the string "yet".
		for (int i = currentIDs.Count - 1; i >= 0; i--) {
			currentIDs [i] = "yet";
		}

		List<Entitlement> currentIDList = new List<Entitlement> ();

		for (int i = 0; i < entitlementList.Count; i++) {
			Entitlement e = entitlementList [i];
			if (e != null) {
				int currentHealth = 0;
				if (!e.ContainsCustom ("currentHealth")) {
					// A pet with no stored currentHealth counts as having full health.
					currentHealth = int.Parse (CollectionCore.Instance.GetAssetInfoByName (e.AssetName).asset.GetCustom ("maxHealth").ToString ());
				} else {
					currentHealth = int.Parse (e.GetCustom ("currentHealth").ToString ());
				}

				// The int is divided by a float, so the ratio is fractional: 40 of 100 gives 0.4,
				// which is excluded, and 50 gives 0.5, which is kept.
				if (currentHealth / float.Parse (CollectionCore.Instance.GetAssetInfoByName (e.AssetName).asset.GetCustom ("maxHealth").ToString ()) >= 0.5f) {
					currentIDList.Add (e);
				}
			}
		}

		currentIDList.Sort (delegate(Entitlement a, Entitlement b)
			{
				int aValue = int.Parse (CollectionCore.Instance.GetAssetInfoByName (a.AssetName).asset.GetCustom ("evolveStage").ToString ());
				int bValue = int.Parse (CollectionCore.Instance.GetAssetInfoByName (b.AssetName).asset.GetCustom ("evolveStage").ToString ());

				if (this.orderType == ORDERTYPE.ASCENDING) {
					return aValue.CompareTo (bValue);
				} else {
					return bValue.CompareTo (aValue);
				}
			});

		// Candidates are ordered by evolveStage in the current order type and capped at six.
		if (currentIDList.Count > 6) {
			currentIDList.RemoveRange (6, currentIDList.Count - 6);
		}

		// At least three candidates are needed. Each slot, from last to first, takes a random
		// remaining candidate, which is then removed so no pet fills two slots.
		if (currentIDList.Count >= 3) {
			UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
			for (int i = currentIDs.Count - 1; i >= 0; i--) {
				int index = UnityEngine.Random.Range (0, currentIDList.Count);
				currentIDs [i] = currentIDList [index].Id;
				currentIDList.RemoveAt (index);
			}
			currentlyShowingTeamIndex = selectedIndex;
			RefreshData ();
			Messenger.Broadcast ("TeamAutoConfigDone");
		} else {
			AlertService.Instance.ShowAlertBox (Language.Get ("LOC_ALERT_ERROR_TITLE"), Language.Get ("LOC_ALERT_NOT_ENOUGH_PET"), AlertSizeType.MID);
		}
	}

	private void remove3DPets(){
		this.pet3DPivotsParent.SetActive (false);
	}

	private void Show3DPets(){
		this.pet3DPivotsParent.SetActive(true);
	}

	/// <summary>
	/// Shows a gem price of count*value for count extra slots. Both numbers come from config
	/// strings, so they must parse as numbers.
	/// </summary>
	private void ShowBuyMoreSpaceOption(){
		float value = float.Parse ((string)ConfigDataManager.Instance.GetConfigValue ("extra_space_value"));
		int count = int.Parse ((string)ConfigDataManager.Instance.GetConfigValue ("extra_space_count"));
		StoreConfirmController.ShowExtraSpaceConfirmation (null, "icon_gem", "gems", (count * value).ToString (), null, "space_plus", "spaces", count.ToString (), this.gameObject, "ExtraSpaceConfirmed");	
	}

	/// <summary>
	/// Shows the spinner and debits (int)(count*value) gems, for example 5 slots at 10 gems each
	/// debits 50.
	/// </summary>
	private void ExtraSpaceConfirmed() {
		LoadingSpinner.Instance.EnableLoadingSpinner (string.Empty, true);
		float value = float.Parse ((string)ConfigDataManager.Instance.GetConfigValue ("extra_space_value"));
		int count = int.Parse ((string)ConfigDataManager.Instance.GetConfigValue ("extra_space_count"));
		int gemCount = (int)(count * value);
		// A balance refresh is treated as a successful debit. Whichever handler fires unsubscribes
		// both.
		CurrencyCore.Instance.OnRefreshOneBalance += OnRefreshOneBalance;
		CurrencyCore.Instance.OnDebitedFailed	+= DebitedFailed;
		CurrencyCore.Instance.DebitCurrency ("Gem", gemCount);
	}

	/// <summary>
	/// On a balance refresh it removes both handlers, raises the inventory limit by the configured
	/// count, rebuilds the view and hides the spinner.
	/// </summary>
	private void OnRefreshOneBalance(string currencyName, int balance) {
		CurrencyCore.Instance.OnRefreshOneBalance -= OnRefreshOneBalance;
		CurrencyCore.Instance.OnDebitedFailed -= DebitedFailed;
		UserCustomData.Instance.IncreasePetInventoryLimit (int.Parse ((string)ConfigDataManager.Instance.GetConfigValue ("extra_space_count")), true);
		RefreshData ();
		LoadingSpinner.Instance.DisableLoadingSpinner ();
	}

	/// <summary>
	/// Removes both handlers, hides the spinner, and then shows an alert for each message that
	/// names a bound failure or a host problem. Other messages show nothing.
	/// </summary>
	private void DebitedFailed(FENRERENError error) {
		CurrencyCore.Instance.OnDebitedFailed -= DebitedFailed;
		CurrencyCore.Instance.OnRefreshOneBalance -= OnRefreshOneBalance;
		LoadingSpinner.Instance.DisableLoadingSpinner ();

		if (error.Messages != null) {
			foreach (string message in error.Messages) {
				if (message != null) {
					if (message.Contains ("lower bound") || message.Contains ("Failed Bound Constraint")) {
						AlertService.Instance.ShowAlertBox (Language.Get ("LOC_ALERT_OK"), Language.Get ("LOC_ALERT_ERROR_TITLE"), Language.Get ("LOC_ALERT_ERROR_GACHA_NEED_GEMS"), AlertSizeType.MID);
					} else if (message.Contains ("host")) {
						AlertService.Instance.ShowAlertBox (Language.Get ("LOC_ALERT_OK"), Language.Get ("LOC_ALERT_ERROR_TITLE"), Language.Get ("LOC_ALERT_INTERNET_REQUIRED"), AlertSizeType.MID);
					}
				}
			}
		} else {
			// A failure with no messages is reported as a connection problem.
			AlertService.Instance.ShowAlertBox (Language.Get ("LOC_ALERT_OK"), Language.Get ("LOC_ALERT_ERROR_TITLE"), Language.Get ("LOC_ALERT_INTERNET_REQUIRED"), AlertSizeType.MID);
		}
	}
		
	public GameObject statArrow;

	public UISprite affinityArrow;
	public UISprite affinity_filter_outline;

	public GameObject FilterButtonContainer_stat;
	public GameObject FilterButtonContainer_affinty;
	/// <summary>
	/// Unhooks the team board, saves the filter state back to CustomPlayerPrefs, removes the
	/// Messenger listeners, clears references to scene objects and unloads unused assets.
	/// </summary>
	private void OnDestroy(){
		if (this.teamManagerBoardObj != null && this.teamManagerBoardObj.GetComponentInChildren<TeamManagerScrollPanel> () != null) {
			this.teamManagerBoardObj.GetComponentInChildren<TeamManagerScrollPanel> ().OnTeamSelected -= OnTeamSelected;
			this.teamManagerBoardObj.GetComponentInChildren<TeamManagerScrollPanel> ().OnAutoConfigTeam -= OnAutoConfigTeam;
		}
		CustomPlayerPrefs.CollectionToggle = (int)this.toggleType;
		CustomPlayerPrefs.CollectionOrder = (int)this.orderType;
		CustomPlayerPrefs.CollectionAffinity = (int)this.affinityType;
		Messenger.RemoveListener("ClearCollectionScrollData", RefreshData);
		Messenger.RemoveListener("ReloadCollectionData", ReloadData);

		// The listener for removed entitlements is removed only while CollectionCore.Instance
		// still exists.
		if (CollectionCore.Instance != null) {
			Messenger.RemoveListener ("OnRemovedEntitlement", HandleOnRemovedEntitlement);
		}
		this.toggleLabel = null;
		this.affinityLabel = null;
		this.scrollCamera = null;
		this.entitlementCounterContainer = null;
		this.entitlementCounterLabel = null;

		Resources.UnloadUnusedAssets ();
	}
}
