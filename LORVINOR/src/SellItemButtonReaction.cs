/*
 * Ties one sell-board slot button to the entitlement at the same index in the
 * SellManagerBoardScript two levels up. The slot's index is the position of the item button whose
 * name matches this GameObject's name.
 */
using UnityEngine;
using LORVINOR.Base;
using FENREREN.Collections;

public class SellItemButtonReaction : ButtonCopyReaction
{
    public override void OnPressedAction()
    {
        if (isPressed)
        {
            for(int i = 0; i < transform.parent.parent.GetComponent<SellManagerBoardScript>().itemButtons.Length; i++)
            {
                // A press on a slot past the end of the selling list is cancelled. For example,
                // with 2 pets listed, the button at index 2 resets isPressed.
                if(transform.parent.parent.GetComponent<SellManagerBoardScript>().itemButtons[i].name.Equals(gameObject.name) && i >= transform.parent.parent.GetComponent<SellManagerBoardScript>().sellingEntitlementList.Count)
                {
                    isPressed = false;
                    break;
                }
            }
        }
    }

    public override void DoUpdateCustomAction()
    {
        for(int i = 0; i < transform.parent.parent.GetComponent<SellManagerBoardScript>().itemButtons.Length; i++)
        {
            if(transform.parent.parent.GetComponent<SellManagerBoardScript>().itemButtons[i].name.Equals(gameObject.name))
            {
                // The entitlement is read from the selling list at the matched index.
                aEntitlement = transform.parent.parent.GetComponent<SellManagerBoardScript>().sellingEntitlementList[i];
                break;
            }
        }
    }

    public override void OnDisableButtonAction(bool isDisabled)
    { 
    }
}
