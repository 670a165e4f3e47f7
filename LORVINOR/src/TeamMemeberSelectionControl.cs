using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;
using FENREREN.Collections;

/// <summary>
/// Team memeber selection control. this is main logic holder of the SelectedScrollItem
/// </summary>
public class TeamMemeberSelectionControl : MonoBehaviour {

	public int teamIndex;
	public int memberIndex;
	public Pet aPet;
	public Entitlement aEntitlement;
	public UISprite bgIcon;
	public UILabel petName;
	public UILabel petAtk;
	public UILabel petHp;
	public PetInfoContainerScript aPetInfoContainerScript;

	void Start(){
		//teamManagerScrollPanel always fit screen of the left side of the screen
		transform.parent.parent.parent.GetComponent<TeamManagerScrollPanel>().currentlyShowingTeamIndex=0;
		//drag events
		Messenger<Vector3,Entitlement>.AddListener("CollectionButtonreleased",OnCollectionButtonreleased);
		//update member events
		Messenger<int,int,Entitlement>.AddListener("TeamMemberUpdate",OnTeamMmeberUpdated);
	}

	public void SetUpInfo(int _teamIndex, int _memberIndex, Pet _aPet){
		teamIndex = _teamIndex;
		if (_aPet != null) {
			
			aPet=_aPet;
			aEntitlement=aPet.GetEntitlement();

			#region set UI
			//refer to CollectionListItem class and its prefab. This entitlements and AssetInfoMod holds enough informataion for SpriteLoader
			AssetInfo _aAssetInfo = CollectionCore.Instance.GetAssetInfoByName (aEntitlement.AssetName);
			petName.text=_aAssetInfo.asset.GetCustom("displayTitle").ToString ();
			petAtk.text=_aAssetInfo.asset.GetCustom("attack").ToString ();
			petHp.text=_aAssetInfo.asset.GetCustom("maxHealth").ToString ();

			//show cool Pet info and hide background
			bgIcon.gameObject.SetActive(false);
			aPetInfoContainerScript.gameObject.SetActive(true);
			aPetInfoContainerScript.SetPetInfo(aEntitlement, false);
			#endregion
		}else {
			//reset UI
			CleanMember(false);
		}

	}

	//When a scroll cell "collection" dragged to this. 
	//Check if scroll cell "collection" dragged to this cell's area
	//Drag the scroll cell "collection" to another team cell 
	//Refresh this cell and scroll cell to "yet"
	void OnCollectionButtonreleased(Vector3 pos,Entitlement ent){
		//if it is dropped onto right area. If the pet is the same as it was selected, it should swap to that position.
		if(pos.x>=transform.position.x-0.1f&&pos.x<=transform.position.x+0.1f&&pos.y>=transform.position.y-0.3f&&pos.y<=transform.position.y+0.1f){
			bool _hasResult=true;
			if(_hasResult){
				//if this member's pet info is the same as ent's pet info, and this team is not exceed the team limits. Or if this is an empty slot and this team is not exceed the team limits
				List<object> _myTeamMembers=UserCustomData.Instance.teamsList[teamIndex] as List<object>;
				int _sameIndex=-1;
				if(teamIndex<=UserCustomData.Instance.teamsList.Count-1){
					for(int i =0;i<_myTeamMembers.Count;i++){
						object _item=_myTeamMembers[i];
						// Looks for the dropped pet already in this team; if it is found, the two
						// slots swap instead of getting a duplicate.
						if(ent.Id.Equals((string)_item)){
							_sameIndex=i;
						}
					}
				}

				if(_sameIndex!=-1){
					object temp = _myTeamMembers[_sameIndex];
					_myTeamMembers[_sameIndex] = _myTeamMembers[memberIndex];
					_myTeamMembers[memberIndex] = temp;
					UserCustomData.Instance.teamsList[teamIndex] = _myTeamMembers;
					// Every cell rebuilds the edited team from the saved list after the swap.
					Messenger<int,int>.Broadcast("ResetTeamInfo", teamIndex, memberIndex);
				}else{
					AssetInfo _aAssetInfo=CollectionCore.Instance.GetAssetInfoByEntitlementId(ent.Id);
					// The slot is filled before saving, because the save reads the id from
					// aEntitlement, which SetUpInfo sets.
					SetUpInfo(teamIndex,memberIndex,new Pet(_aAssetInfo,ent));

					#region Update UserCustomData
					UserCustomData.Instance.UpdateTeamsList(teamIndex,memberIndex,aEntitlement.Id);
					//refresh cell
					Messenger<int>.Broadcast("CheckIfScrollViewPetIsSelectedInTeam",teamIndex);
					#endregion
				}
			}
		}else if(aEntitlement!=null&&ent.AssetName.Equals(aEntitlement.AssetName)&&pos.y>-0.3f){//If this cell has pet information and "collection" is the same as "this cell", and it is released in the team manager area.
			if(aEntitlement.Id.Equals(ent.Id)){
				// Raises the flag that stops the drag that follows from paging the panel.
				Messenger.Broadcast("TeamMemberHovered");

				//if current slot is empty, and it is dragged out. clean
				if(teamIndex==transform.parent.parent.parent.GetComponent<TeamManagerScrollPanel>().currentlyShowingTeamIndex){
					//this is on the displayed cell
					CleanMember(true);
				}
			}
		}
	}

	void OnTeamMmeberUpdated(int _teamIndex, int _memberIndex,Entitlement _aEntitlement){
		// Each slot reacts only to updates aimed at its own team and position.
		if (teamIndex == _teamIndex && memberIndex == _memberIndex) {
			if (_aEntitlement != null) {
				AssetInfo _aAssetInfo = CollectionCore.Instance.GetAssetInfoByName (_aEntitlement.AssetName);
				Pet _aPet = new Pet (_aAssetInfo, _aEntitlement);
				SetUpInfo (teamIndex, memberIndex, _aPet);
			} else {
				SetUpInfo (teamIndex, memberIndex,null);
			}
		}

	}

	//set this cell to empty non-display cell
	//shouldReloadView only be true when drag the collection out
	void CleanMember(bool shouldReloadView = true){
		aPet=null;
		aEntitlement=null;
		bgIcon.spriteName="icon_emptyslot";
		bgIcon.gameObject.SetActive(true);
		petName.text="---";
		petAtk.text="---";
		petHp.text="---";

		//reset on data layer for save function
		List<object> _myTeamMembers=UserCustomData.Instance.teamsList[teamIndex] as List<object>;
		if(memberIndex<_myTeamMembers.Count){
			_myTeamMembers[memberIndex]="yet";
		}else{
			_myTeamMembers.Add("yet");
		}

		aPetInfoContainerScript.gameObject.SetActive(false);

		if(shouldReloadView){
			Messenger.Broadcast("ClearCollectionScrollData");
		}
	}

	void OnDestroy(){
		bgIcon=null;
		petName=null;
		petAtk=null;
		petHp=null;
		aPetInfoContainerScript=null;
		Messenger<Vector3,Entitlement>.RemoveListener("CollectionButtonreleased",OnCollectionButtonreleased);
		Messenger<int,int,Entitlement>.RemoveListener("TeamMemberUpdate",OnTeamMmeberUpdated);
	}
}
