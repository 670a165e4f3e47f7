/*
 * Builds the friends list in three asynchronous steps. Refresh gathers Facebook friend ids from
 * the social service and asks BaaSManager for the matching game users. HandleBaaSGetFriends stores
 * those users and asks for the energy-sent records, and HandleOnGetEnergySentData maps each
 * receiver id to its last send time. Each handler unsubscribes itself from the event it was
 * attached to. shouldShowList, set by Refresh, decides at the end whether the scroll panel is
 * filled or only the spinner is hidden.
 */
using System.Collections.Generic;
using LORVINOR.Services;
using LORVINOR.Base;
using UnityEngine;



public class FriendsController : MonoBehaviour {

	public GameObject friendsPanel;
	public GameObject friendPrefab;
	public MailScrollPanelScript mMailScrollPanelScript;

	private bool shouldShowList;

	/// <summary>
	/// Game user records from BaaS, in the order the reply dictionary enumerates them; handed to
	/// the scroll panel in UpdateUI.
	/// </summary>
	private List<object> friends = new List<object>();
	private Dictionary<string, string> energySentDictionary = new Dictionary<string, string>();

	public void Refresh(bool _shouldShowList) {
		mMailScrollPanelScript.ClearData();
		shouldShowList = _shouldShowList;

		// Guests and players not logged in to Facebook get only the cleared panel; no request is
		// made.
		if(!Singleton<UserCustomData>.Instance.isGuest && FB.IsLoggedIn) {
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			// This local shadows the friends field; it holds social entries, while the field is
			// filled later from the BaaS reply.
			List<object> friends = SocialService.GetSocialNetwork(SocialType.Facebook).GetFriends();

			if(friends != null) {
				List<string> fbIds = new List<string>();
				for(int i = 0; i < friends.Count; i++) {
					Dictionary<string, object> friend = friends[i] as Dictionary<string, object>;
					// Each social entry must hold "name" and "id"; a missing key throws.
					DLog.Log ("Friend: " + friend["name"] + 
					          " : " + friend["id"], DLogColor.GREEN);
					
					fbIds.Add((string)friend["id"]);
				}
				// With no ids no BaaS request is made, so the spinner is hidden here instead.
				if(fbIds.Count > 0) {
					Singleton<BaaSManager>.Instance.OnGetFriends += HandleBaaSGetFriends;
					Singleton<BaaSManager>.Instance.GetUsersByFriendId(fbIds.ToArray());
				} else {
					LoadingSpinner.Instance.DisableLoadingSpinner();
				}
			} else {
				LoadingSpinner.Instance.DisableLoadingSpinner();
			}
		}
	}

	private void HandleBaaSGetFriends (Dictionary<string, object> data) {
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Singleton<BaaSManager>.Instance.OnGetFriends -= HandleBaaSGetFriends;

		if( data != null && data.Count > 0){
			DLog.Log("BaaS Got Friends", DLogColor.CYAN);
			var friendIds = new List<string>();
			friends.Clear();
			foreach (KeyValuePair<string,object> friend in data) {
				friends.Add(friend.Value);
				Dictionary<string, object> userData = friend.Value as Dictionary<string, object>;
				// Users without a "fenrerenId" stay in the list but are left out of the energy
				// query.
				if(userData.ContainsKey("fenrerenId")) {
					friendIds.Add((string)userData["fenrerenId"]);
				}
				
			}

			Singleton<BaaSManager>.Instance.OnGetEnergySentData += HandleOnGetEnergySentData;
			Singleton<BaaSManager>.Instance.GetEnergySentData(Singleton<UserCore>.Instance.mUser.UserId, friendIds.ToArray());
		} else {
			DLog.Log("BaaS No Friends: " + data, DLogColor.MAGENTA);
		}
	}

	void HandleOnGetEnergySentData (Dictionary<string, object> data)
	{
		Singleton<BaaSManager>.Instance.OnGetEnergySentData -= HandleOnGetEnergySentData;

		if( data != null && data.Count > 0){
			DLog.Log("BaaS HandleOnGetEnergySentData", DLogColor.CYAN);
			energySentDictionary.Clear();
			foreach (KeyValuePair<string,object> energy in data) {
				Dictionary<string, object> userData = energy.Value as Dictionary<string, object>;
				if(userData.ContainsKey("receiverId") && userData.ContainsKey("sentTime")) {
					// Add throws if two records share a receiverId.
					energySentDictionary.Add((string)userData["receiverId"], (string)userData["sentTime"]);
				}
			}
			// With shouldShowList false, as on scene start, the data is only cached for a later
			// Refresh(true).
			if(shouldShowList) {
				UpdateUI();
			} else {
				LoadingSpinner.Instance.DisableLoadingSpinner();
			}

		} else {
			DLog.Log("BaaS Never sent: " + data, DLogColor.MAGENTA);
			if(shouldShowList) {
				UpdateUI();
			} else {
				LoadingSpinner.Instance.DisableLoadingSpinner();
			}
		}
	}


	private void UpdateUI () {
		mMailScrollPanelScript.SetUpFriendsScrollPanel(friends, energySentDictionary);
	}

	private void OnDestroy() {
		friendsPanel = null;
		friendPrefab = null;
		mMailScrollPanelScript = null;
	}
}
