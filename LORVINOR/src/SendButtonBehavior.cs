/*
 * Toggles the send button and restyles its icons: a white heart and normal arrow when enabled, a
 * gray heart and gray arrow sprite when disabled.
 */
using UnityEngine;

public class SendButtonBehavior : MonoBehaviour {
	public UISprite heartIcon;
	public UISprite arrowIcon;
	public UIButton sendButton;

	public void Enable(bool enabled) {
		sendButton.isEnabled = enabled;

		if (enabled){
			//HeartIcon stuff
			heartIcon.color = Color.white;
			arrowIcon.spriteName = "icon_send_arrow";
		} else {
			//HeartIcon stuff
			heartIcon.color = Color.gray;
			
			arrowIcon.spriteName = "icon_send_arrow_gray";
		}
	}

    void OnDestroy()
    {
        heartIcon = null;
        arrowIcon = null;
        sendButton = null;
    }
}
