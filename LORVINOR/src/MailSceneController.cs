/*
 * Switches the mail scene between its inbox and friends tabs. On start the inbox is shown while
 * friend data is fetched without filling the list. Each tab button restyles both headers, making
 * the pressed one taller, lighter, larger-labelled and drawn on top, then refreshes its controller
 * with the list shown and posts an analytics event.
 */
using UnityEngine;
using FENREREN.Core.Analytics;
using LORVINOR.Base;

public class MailSceneController : MonoBehaviour {

	public UISprite inboxButtonBGImage;
	public UISprite friendsButtonBGImage;
	
	public UILabel inboxButtonLabel;
	public UILabel friendsButtonLabel;
	public MailboxController mMailBoxController;
	public FriendsController mFriendsController;
	

	void Start () {
		mMailBoxController.Refresh(true);
		// Passing false fetches friends and energy records without filling the list, so the
		// friends tab already has data cached.
		mFriendsController.Refresh(false);
	}
	

	public void InboxButtonPressed() {
		// A y scale of 100 marks the selected tab and 80 the other; FriendsButtonPressed uses the
		// same values swapped, so both handlers must change together.
		inboxButtonBGImage.transform.localScale = new Vector3(inboxButtonBGImage.transform.localScale.x, 100, inboxButtonBGImage.transform.localScale.z);
		friendsButtonBGImage.transform.localScale = new Vector3(friendsButtonBGImage.transform.localScale.x, 80, friendsButtonBGImage.transform.localScale.z);
		
		inboxButtonBGImage.color = new Color(61f/255f, 39f/255f, 11f/255f);
		friendsButtonBGImage.color = new Color(35f/255f, 21f/255f, 13f/255f);
		
		inboxButtonLabel.transform.localScale = new Vector3(28, 28, 1);
		friendsButtonLabel.transform.localScale = new Vector3(24, 24, 1);
		
		inboxButtonLabel.color = new Color(97f/255f, 130f/255f, 6f/255f);
		friendsButtonLabel.color = new Color(76/255f, 59/255f, 34f/255f);

		// Depth 15 draws the selected header on top; the unselected depth is 4 here but 10 in
		// FriendsButtonPressed.
		inboxButtonBGImage.depth = 15;
		friendsButtonBGImage.depth = 4;

		mMailBoxController.Refresh(true);
		AnalyticsManager.Instance.PostEvent("enter_mailbox", null);
	}
	
	public void FriendsButtonPressed() {
		inboxButtonBGImage.transform.localScale = new Vector3(inboxButtonBGImage.transform.localScale.x, 80, inboxButtonBGImage.transform.localScale.z);
		friendsButtonBGImage.transform.localScale = new Vector3(friendsButtonBGImage.transform.localScale.x, 100, friendsButtonBGImage.transform.localScale.z);
		
		inboxButtonBGImage.color = new Color(35f/255f, 21f/255f, 13f/255f);
		friendsButtonBGImage.color = new Color(61f/255f, 39f/255f, 11f/255f);
		
		inboxButtonLabel.transform.localScale = new Vector3(24, 24, 1);
		friendsButtonLabel.transform.localScale = new Vector3(28, 28, 1);
		
		inboxButtonLabel.color = new Color(76/255f, 59/255f, 34f/255f);
		friendsButtonLabel.color = new Color(97f/255f, 130f/255f, 6f/255f);

		inboxButtonBGImage.depth = 10;
		friendsButtonBGImage.depth = 15;

		mFriendsController.Refresh(true);

		AnalyticsManager.Instance.PostEvent("enter_friendbox", null);

	}

	private void OnDestroy() {
		inboxButtonBGImage = null;
		friendsButtonBGImage = null;
		mMailBoxController = null;
		mFriendsController = null;
		// Runs after the references are nulled so assets they held can be unloaded.
		Resources.UnloadUnusedAssets();
	}
}
