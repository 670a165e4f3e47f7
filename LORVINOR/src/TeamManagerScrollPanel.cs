using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;
using FENREREN.Collections;

public class TeamManagerScrollPanel :ScrollPanel {

	UIDraggablePanel aUIDraggablePanel;
	public GameObject rightButton;
	public GameObject leftButton;
	TeamManagerScrollCell aTeamManagerScrollCell;
	public event System.Action<int> OnTeamSelected;
	SpringPanel sp;
	List<object> teamList=new List<object>();
	int currentIndex=-1;
	List<GameObject> cellList = new List<GameObject> ();
	public event System.Action<int> OnAutoConfigTeam;
	bool shouldAvoidScroll;
	int teamIndex=-1;
	public int currentlyShowingTeamIndex=-1;

	/// <summary>
	/// Guarantees at least one team before Show runs, so SetUpCell always has a team list to index.
	/// </summary>
	void Start () {
		//if userdata stores nothing, create new data with 1 empty team, and copy this to origianlTeamsList to save new data.
		if(UserCustomData.Instance.teamsList.Count==0){
			UserCustomData.Instance.CreateEmptyTeam();
			GameObject.Find("CollectionSceneController").GetComponent<CollectionTeamListSaveScript>().HardCopyOriginalTeam();
		}

		teamList=UserCustomData.Instance.teamsList;
		Show (teamList);

		// These listeners are removed again in OnDestroy; a new subscription needs a matching
		// removal there.
		Messenger<int,int>.AddListener("ResetTeamInfo",ResetTeamInfo);
		Messenger.AddListener("TeamMemberHovered",TeamMemberHovered);
		Messenger.AddListener("OnRemovedEntitlement",OnRemovedEntitlement);
		//add on drag finish event
		aUIDraggablePanel = this.gameObject.GetComponent<UIDraggablePanel> ();
		aUIDraggablePanel.onDragFinished += OnDragFinished;

		rightButton.SetActive (true);
		leftButton.SetActive (false);
	}

	public override void SetUpCell(int _currentIndex,GameObject _aCell){
		if(!cellList.Contains(_aCell)){
			cellList.Add (_aCell);
		}
		// Keeps the most recently set up cell, which is the one OnDestroy unsubscribes from.
		currentIndex=_currentIndex;
		aTeamManagerScrollCell=_aCell.GetComponent<TeamManagerScrollCell>();

		//teamList stores the whole data
		List<object> teamMemberList=teamList[_currentIndex] as List<object>;
		// Removing before adding keeps one subscription per cell when the same cell is set up
		// again.
		aTeamManagerScrollCell.OnAutoConfigTeam-=AutoConfigButtonPressed;
		aTeamManagerScrollCell.OnAutoConfigTeam+=AutoConfigButtonPressed;
		aTeamManagerScrollCell.SetUpPets(_currentIndex,teamMemberList);
	}

	void ResetTeamInfo(int _teamIndex,int _memberIndex){
		teamIndex=_teamIndex;
		teamList=UserCustomData.Instance.teamsList;
		// Expects cellList to hold a cell for every team index it is sent; it is filled only as
		// SetUpCell sees each cell.
		SetUpCell(teamIndex,cellList[teamIndex]);
	}

	public override void ClearData () {
		base.ClearData ();
	}

	void OnDragFinished(){

		// A hover on a team member sets this flag, so the drag that follows drops a pet instead of
		// turning the page; the flag is cleared after one skipped drag.
		if(shouldAvoidScroll){
			shouldAvoidScroll=false;
			return;
		}

		//get all cells
		TeamManagerScrollCell[] _allCells=this.gameObject.GetComponentsInChildren<TeamManagerScrollCell>();
		if(UICamera.currentTouch!=null){
			//drag to the left
			if(UICamera.currentTouch.totalDelta.x<0){
				for(int i=0;i<_allCells.Length;i++){
					TeamManagerScrollCell _aCell=_allCells[i];
					// Dragging left springs to the first cell still right of screen centre. Target
					// x is -width*i; for example, with a width of 1024, cell 2 goes to -2048.
					if(_aCell.gameObject.transform.position.x>0){
						sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth()*i, base.transform.localPosition.y, 0f), 10);
						sp.onFinished+=SpringPanelMoveFinished;
						break;
					}else{
						if(i==_allCells.Length-1){
							if(_aCell.gameObject.transform.position.x<=0){
								// Already on the last cell, so only the arrow buttons are
								// refreshed.
								SpringPanelMoveFinished();
							}
						}
					}
				}
			}else if(UICamera.currentTouch.totalDelta.x>0){//drag to the right
				for(int i=_allCells.Length-1;i>=0;i--){
					TeamManagerScrollCell _aCell=_allCells[i];
					if(_aCell.gameObject.transform.position.x<0){
						sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth()*i, base.transform.localPosition.y, 0f), 10);
						sp.onFinished+=SpringPanelMoveFinished;
						break;
					}else{
						if(i==0){
							if(_aCell.gameObject.transform.position.x>=0){
								SpringPanelMoveFinished();
							}
						}
					}
				}
			}else{//there is no drag, so we should find the smallest distance 
				// Without a drag the panel snaps to a cell near the centre. Cells farther than 100
				// units from the centre are never picked.
				float _distance=100;
				int index=-1;
				for(int i=_allCells.Length-1;i>=0;i--){
					TeamManagerScrollCell _aCell=_allCells[i];
					float _currentDistance= Mathf.Abs(0-_aCell.gameObject.transform.position.x);
					if(_currentDistance<=_distance){
						index=i;
					}
					_distance=_currentDistance;
				}
				if(index>-1){
					sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth()*index, base.transform.localPosition.y, 0f), 10);//set locator position for defocus position
					sp.onFinished+=SpringPanelMoveFinished;
				}
			}
		}
	}

	void SpringPanelMoveFinished(){
		CheckDirectionButton();
	}
		
	void RightButtonPressed(){
		//get all cells
		TeamManagerScrollCell[] _allCells=this.gameObject.GetComponentsInChildren<TeamManagerScrollCell>();
		for(int i=0;i<_allCells.Length-1;i++){
			TeamManagerScrollCell _aCell=_allCells[i];
			// The cell counts as shown when its truncated x is 0. The last cell is never matched
			// here, because there is no page to its right.
			if(((int)_aCell.gameObject.transform.position.x==0)&&(i<_allCells.Length-1)){//teh first truly fit the screen
				sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth()*(i+1), base.transform.localPosition.y, 0f), 10);//set locator position for defocus position
				sp.onFinished+=SpringPanelMoveFinished;
				break;
			}
		}
	}

	void LeftButtonPressed(){
		//get all cells
		TeamManagerScrollCell[] _allCells=this.gameObject.GetComponentsInChildren<TeamManagerScrollCell>();
		for(int i=_allCells.Length-1;i>=0;i--){
			TeamManagerScrollCell _aCell=_allCells[i];
			// A match at index 0 is skipped, because there is no page to the left of the first
			// cell.
			if(((int)_aCell.gameObject.transform.position.x==0)&&(i>0)){//teh first truly fit the screen
				sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth()*(i-1), base.transform.localPosition.y, 0f), 10);//set locator position for defocus position
				sp.onFinished+=SpringPanelMoveFinished;
				break;
			}
		}
	}

	//update the direction buttons and the shown team depending on which cell is displayed
	void CheckDirectionButton(){
		//get all cells
		TeamManagerScrollCell[] _allCells=this.gameObject.GetComponentsInChildren<TeamManagerScrollCell>();
		// Shown teams are reported as 0 for the first, the last index for the last, or 1 for anything between them.
		if(((int)_allCells[0].gameObject.transform.position.x==0)){//if display the first cell
			rightButton.SetActive(true);
			leftButton.SetActive(false);
			currentlyShowingTeamIndex=0;
		}else if(((int)_allCells[_allCells.Length-1].gameObject.transform.position.x==0)){//display the last cell
			rightButton.SetActive(false);
			leftButton.SetActive(true);
			currentlyShowingTeamIndex=_allCells.Length-1;
		}else{
			leftButton.SetActive(true);
			rightButton.SetActive(true);
			currentlyShowingTeamIndex=1;
		}

		// Turns the 2D UI camera back on after each page move.
		UIPositionHelpUtil.EnableUICamera("2DCamera",true,false);

		if (OnTeamSelected != null) {
			OnTeamSelected (currentlyShowingTeamIndex);
		}
	}

	void AutoConfigButtonPressed(){
		//auto config team, add listener to listening on auto config done, to refresh the team
		Messenger.AddListener ("TeamAutoConfigDone", TeamAutoConfigDone);
		if (OnAutoConfigTeam != null) {
			OnAutoConfigTeam (currentlyShowingTeamIndex);
		}
	}

	void TeamAutoConfigDone(){
		Messenger.RemoveListener ("TeamAutoConfigDone", TeamAutoConfigDone);
		//refresh team
		if (currentlyShowingTeamIndex != -1) {
			SetUpCell (currentlyShowingTeamIndex, cellList [currentlyShowingTeamIndex]);
		}

		CheckDirectionButton ();
	}

	void TeamMemberHovered () {
		shouldAvoidScroll=true;
	}

	void OnRemovedEntitlement () {
		ClearData ();
		teamList=UserCustomData.Instance.teamsList;
		Show (teamList);
	}

	void OnDestroy(){
		Messenger.RemoveListener("TeamMemberHovered",TeamMemberHovered);
		Messenger<int,int>.RemoveListener("ResetTeamInfo",ResetTeamInfo);
		if(aUIDraggablePanel!=null){
			aUIDraggablePanel.onDragFinished-=OnDragFinished;
		}
		Messenger.RemoveListener("OnRemovedEntitlement",OnRemovedEntitlement);
		aTeamManagerScrollCell.OnAutoConfigTeam -= AutoConfigButtonPressed;
	}
}
