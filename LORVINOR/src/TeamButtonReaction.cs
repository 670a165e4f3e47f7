/*
 * A team slot button: dragging makes a copy of its pet, and LoadDetailView opens a detail view for
 * it. The entitlement comes from the TeamMemeberSelectionControl on the parent.
 * DoUpdateCustomAction disables panel dragging and sets copiedObjectExists. OnPressedAction turns
 * dragging back on when isPressed is false and clears the flag otherwise.
 */
using UnityEngine;
using LORVINOR.Base;
using FENREREN.Collections;

public class TeamButtonReaction : ButtonCopyReaction
{
    private UIDragPanelContents mUIDragPanelContents;
    public GameObject detailViewPrefab;
    /// <summary>
    /// While this is set, LoadDetailView does not open the detail view. LoadDetailView clears it
    /// again.
    /// </summary>
    private bool copiedObjectExists;
    public PetInfoContainerScript aPetInfoContainerScript;

    void Start( )
    {
        mUIDragPanelContents = GetComponent <UIDragPanelContents>( );
    }

    public override void OnPressedAction()
    {
        if (!isPressed)
        {
            mUIDragPanelContents.enabled = true;
        }
        else
        {
            // A press on an empty slot, one with no entitlement, is cancelled.
            if (transform.parent.GetComponent<TeamMemeberSelectionControl>().aEntitlement == null)
            {
                isPressed = false;
            }
            copiedObjectExists = false;
        }
    }
    
    public override void DoUpdateCustomAction()
    {
        mUIDragPanelContents.enabled = false;
        copiedObjectExists = true;
        aEntitlement = transform.parent.GetComponent<TeamMemeberSelectionControl>().aEntitlement;
        Messenger.Broadcast("TeamMemberHovered");
    }

    public override void OnDisableButtonAction(bool isDisabled)
    { 
    }

    /// <summary>
    /// The entitlement is re-read from the parent first, so a slot emptied since the last press
    /// opens nothing. The view is created under the GameObject named "Panel", keeps the prefab's
    /// local position and is shown the Pet from the linked card.
    /// </summary>
    public void LoadDetailView()
    {
        aEntitlement = transform.parent.GetComponent<TeamMemeberSelectionControl>().aEntitlement;
        if (!copiedObjectExists && aEntitlement != null)
        {
            GameObject aGameObject = null;
            Transform aTransform = GameObject.Find("Panel").transform;
            aGameObject = (GameObject)Instantiate(detailViewPrefab);
            aGameObject.name = "CollectionDetailView";
            aGameObject.transform.parent = aTransform;
            aGameObject.transform.localScale = Vector3.one;
            aGameObject.transform.localPosition = detailViewPrefab.transform.localPosition;
            CollectionDetailController cController = aGameObject.GetComponent<CollectionDetailController>();

            cController.SetUpPetInfo(aPetInfoContainerScript.aPet);
        }
        copiedObjectExists = false;
    }
    
    void OnDestroy()
    {
        detailViewPrefab = null;
        aPetInfoContainerScript = null;
    }
}
