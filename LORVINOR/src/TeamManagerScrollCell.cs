using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;
using FENREREN.Collections;

public class TeamManagerScrollCell : MonoBehaviour {

	public UILabel teamNameLabel;
	public TeamMemeberSelectionControl team1Selection;//number 1 team member
	public TeamMemeberSelectionControl team2Selection;//number 2 team member
	public TeamMemeberSelectionControl team3Selection;//number 3  team member
	public BoxCollider collider;
	public int selectedTeamNumber=-1;
	List<Pet> pets=new List<Pet>();
	public event System.Action OnAutoConfigTeam;

	void Awake(){
		// Stretches the hit area to one full screen width, matching the one-screen-width step the
		// panel uses when paging between cells.
		collider.size = new Vector3(UIPositionHelpUtil.GetScreenWidth(),collider.size.y,collider.size.z);
	}

	void Start(){

	}
		       
	//the current index passed from back-end
	public void SetUpPets (int _currentIndex, List<object> memberList) {
		// The list is rebuilt from scratch on every call, so a refresh never keeps pets from a
		// previous team.
		pets = null;
		pets = new List<Pet> ();
		teamNameLabel.text=Language.Get("LOC_TEAM_TITLE")+(_currentIndex+1);//Team X
		//set the color for team name depending on the team index
		if(_currentIndex==0){
			teamNameLabel.color=new Color(235f/255f,11f/255f,180f/255f);
		}else if(_currentIndex==1){
			teamNameLabel.color=new Color(0f/255f,233f/255f,142f/255f);
		}else{
			teamNameLabel.color=new Color(155f/255f,245f/255f,0f/255f);
		}

		List<object> needCheckMembers = new List<object> ();
		// Builds one entry per stored member, in order, so pets[i] always lines up with
		// memberList[i]; an unknown entitlement or a missing asset becomes a null, shown as an
		// empty slot.
		foreach (var item in memberList) {
			//look up pet info from EntitlementStore using entitlement id as key
			Entitlement _ent = CollectionCore.Instance.GetEntitlementById((string)item);
			//if pet exists in EntitlementStore
			if (_ent != null) {
				//create pet class
				AssetInfo _info = CollectionCore.Instance.GetAssetInfoByName(_ent.AssetName);
				if (_info != null) {
					pets.Add (new Pet (_info, _ent));
				} else {
					needCheckMembers.Add (item);
					pets.Add (null);
				}
			} else {//Empty slot
				needCheckMembers.Add (item);
				pets.Add (null);
			}
		}

		if (needCheckMembers.Count > 0) {
			foreach (var item in needCheckMembers) {
				int _ix = memberList.IndexOf (item);
				memberList [_ix] = item;
			}
			// Writes the team's member list back into the saved teams, but only when at least one
			// member could not be resolved.
			UserCustomData.Instance.teamsList [_currentIndex] = memberList;
		}

		//make sure that we have 3 team member arrays
		if (pets.Count == 0) {
			pets.Add (null);
			pets.Add (null);
			pets.Add (null);
		}

		//assign info into team members
		for (int i = 0; i < pets.Count; i++) {
			// Only indices 0 to 2 reach a slot; entries past the third are ignored.
			if (i == 0) {
				team1Selection.SetUpInfo (_currentIndex, i, pets [i]);
			} else if (i == 1) {
				team2Selection.SetUpInfo (_currentIndex,i, pets [i]);
			} else if (i == 2) {
				team3Selection.SetUpInfo (_currentIndex, i, pets [i]);
			}
		}
	}

	public void ShowPetDetail () {

	}

	void AutoConfigButtonPressed(){
		if (OnAutoConfigTeam != null) {
			OnAutoConfigTeam ();
		}
	}

	public void OnDestroy(){
		teamNameLabel = null;
		team1Selection = null;
		team2Selection = null;
		team3Selection = null;
	}
}
