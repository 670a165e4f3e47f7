/*
 * Forwards a CheckTutorialStatus call to the game preview so it can set the main HUD state.
 */
using UnityEngine;

public class BackButtonTutorialCheckScript : MonoBehaviour {

    public GamePreviewController aGamePreviewController;
    
    void CheckTutorialStatus()
    {
        aGamePreviewController.CheckTutorialStatusForCloseButton();
    }
}
