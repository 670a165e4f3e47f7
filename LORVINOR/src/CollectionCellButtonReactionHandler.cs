/*
 * Adapts the press-and-hold copy behaviour to a collection cell. It cancels the hold for pets
 * already in a team or cells without an entitlement, stops panel dragging while a copy exists,
 * passes the cell's entitlement to the base class, and mirrors the copy state into
 * CollectionCellButtonScript.isButtonCopied. SetPetSelected lights the indicator for a team index
 * or for selling.
 */
using UnityEngine;

public class CollectionCellButtonReactionHandler : ButtonCopyReaction {

	UIDragPanelContents mUIDragPanelContents;

	public bool isThePetInTeam;
	public UISprite selectedIndicator01;
	public UISprite selectedIndicator02;
	public UISprite selectedIndicator03;
    public UISprite sellIndicator;
	// Use this for initialization
	void Start () {
		mUIDragPanelContents = GetComponent<UIDragPanelContents>();
	}

	public void SetPetSelected(bool _isThePetInTeam, Camera _pet3dCamera, int _teamIndex=0,bool isSellingPanelShown = false){
		pet3dCamera = _pet3dCamera;
		isThePetInTeam = _isThePetInTeam;

        // With the selling panel shown, indicators are not cleared, so repeated calls add more lit
        // indicators.
        if(!isSellingPanelShown)
        {
            selectedIndicator01.gameObject.SetActive(false);
            selectedIndicator02.gameObject.SetActive(false);
            selectedIndicator03.gameObject.SetActive(false);
            sellIndicator.gameObject.SetActive(false);
        }
        
		if (isThePetInTeam)
        {
			if(_teamIndex == 0){
				selectedIndicator01.gameObject.SetActive(true);
			}
			if(_teamIndex == 1){
				selectedIndicator02.gameObject.SetActive(true);
			}
			if(_teamIndex == 2){
				selectedIndicator03.gameObject.SetActive(true);
			}
            // Index -1 lights the sell indicator; any index other than 0, 1, 2 or -1 lights
            // nothing.
            if (_teamIndex == -1)
            {
                sellIndicator.gameObject.SetActive(true);
            }
		}
	}

	public override void OnPressedAction(){
		if(isPressed == false){
			mUIDragPanelContents.enabled = true;
		}else{
			// Resetting isPressed after the base class set it keeps Update from ever starting the
			// hold for this press.
			if (isThePetInTeam || GetComponent<CollectionCellButtonScript>().entitlement == null){
				isPressed = false;
			}
		}
	}
	
	public override void DoUpdateCustomAction(){
		// Panel dragging stays off while the copy follows the finger and is turned back on when
		// the press ends.
		mUIDragPanelContents.enabled = false;
		aEntitlement = GetComponent<CollectionCellButtonScript>().entitlement;
	}

	public override void OnDisableButtonAction(bool isDisabled){
		gameObject.GetComponent<CollectionCellButtonScript>().isButtonCopied = isDisabled;
	}

	void OnDestroy(){
		selectedIndicator01 = null;
		selectedIndicator02 = null;
		selectedIndicator03 = null;
	}

}
