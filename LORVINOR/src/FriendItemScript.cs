/*
 * Drives one friend row: SetFriend fills the name and id from a friend dictionary and fetches the
 * profile picture, and the send button mails a health pack to that friend. Sending is a chain of
 * one-shot BaaSManager callbacks: SendHealthPack posts the mail, HandleOnAddMail records the send
 * time on a non-null reply, and HandleOnSetEnergySentData hides the spinner and rechecks the
 * button. mailSentTime carries the send timestamp across these callbacks and is cleared at the
 * end. CheckEnergyButton disables the button while the configured cooldown has not run out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using UnityEngine;

public class FriendItemScript : MonoBehaviour {
	public GameObject photoObj;
	public UILabel friendLabel;
	public string friendId;
	public string energySentId;
	public GameObject sendButton;

	public GameObject mailRelatedObjects;

	private string mailSentTime;


	/// <summary>
	/// Hides the mail-related child objects when the row starts.
	/// </summary>
	void Start() {
		mailRelatedObjects.SetActive(false);
	}
	/// <summary>
	/// Expects the keys "fbName" and "fenrerenId" holding strings; a missing key throws. The
	/// picture is fetched only when "fbId" is present, with the spinner shown until the download
	/// callback runs.
	/// </summary>
	public void SetFriend (Dictionary<string, object> friend){
		friendLabel.text = (string) friend["fbName"];
		friendId = (string) friend["fenrerenId"];
		energySentId = string.Empty;

		if(friend.ContainsKey("fbId")) {
			string facebookId = (string) friend["fbId"];
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			PhotoURLHandler.Instance.GetPhotoTexture("https://graph.facebook.com/" + facebookId + "/picture?width=100&height=100", delegate( Texture2D Tex){
				// The row may be destroyed before the download ends, and OnDestroy nulls photoObj,
				// so the texture is applied only if it is still set; the spinner is released
				// either way.
				if(photoObj != null) {
					photoObj.renderer.material.mainTexture = Tex;
					photoObj.renderer.material.shader = Shader.Find("Unlit/Texture");
				}
				LoadingSpinner.Instance.DisableLoadingSpinner();
			});
		}
	}

	/// <summary>
	/// Example: timeStr 10:00 with energy_send_timer 30 gives addedTime 10:30. At app time 10:20
	/// the compare is &gt;= 0 and the button is disabled. At 10:31 nothing changes, because this
	/// method never enables it.
	/// </summary>
	public void CheckEnergyButton(string timeStr) {
		DateTime result = DateTime.Parse(timeStr, CultureInfo.InvariantCulture);
		int energyTimer  = int.Parse((string) Singleton<ConfigDataManager>.Instance.GetConfigValue("energy_send_timer"));
		DateTime addedTime = result.AddMinutes((double)energyTimer);
		if(DateTime.Compare(addedTime , Singleton<AppController>.Instance.GetAppTime().GetDateTime()) >= 0) {
			Enable(false);
		}
	}

	private void SendHealthPack() {
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		Debug.LogError ("sending Health");
		// Written with the invariant culture so that CheckEnergyButton's invariant parse reads it
		// back.
		mailSentTime = Singleton<AppController>.Instance.GetAppTime().GetDateTime().ToString(CultureInfo.InvariantCulture);
		// The stamp equals the current app time, so for a non-negative timer the button is
		// disabled at once.
		CheckEnergyButton(mailSentTime);
		// Subscribed before the request so the reply is not missed; the handler removes itself.
		Singleton<BaaSManager>.Instance.OnAddMail += HandleOnAddMail;
		Singleton<BaaSManager>.Instance.AddMailToUser(Singleton<UserCore>.Instance.mUser.UserId, 
			                                                Singleton<UserCustomData>.Instance.screenName, 
			                                                friendId, 
			                                                "asset", 
			                                                	(string) Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name"), 
			                                                Language.Get("LOC_MAIL_HEALTHPACK_MESSAGE"),
			                                                mailSentTime);

		FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("send_heart", null);
	}

	/// <summary>
	/// Only a non-null reply goes on to store the send time on the server.
	/// </summary>
	private void HandleOnAddMail (Dictionary<string, object> obj) {
		Debug.LogError ("Health Sent");
		Singleton<BaaSManager>.Instance.OnAddMail -= HandleOnAddMail;
		if(obj != null) {
			Singleton<BaaSManager>.Instance.OnSetEnergySentData += HandleOnSetEnergySentData;
			Singleton<BaaSManager>.Instance.SetEnergySentTime(Singleton<UserCore>.Instance.mUser.UserId, friendId, Singleton<AppController>.Instance.GetAppTime().GetDateTime().ToString(CultureInfo.InvariantCulture));
		}
	}


	private void HandleOnSetEnergySentData(Dictionary<string, object> obj) {
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Singleton<BaaSManager>.Instance.OnSetEnergySentData -= HandleOnSetEnergySentData;

		// Rechecks with the stamp taken when sending began, then clears it so a stray later
		// callback does nothing.
		if(mailSentTime != null) {
			CheckEnergyButton(mailSentTime);
		}
		mailSentTime = null;
	}

	/// <summary>
	/// Forwards the flag to the SendButtonBehavior on sendButton.
	/// </summary>
	public void Enable(bool flag){
		if(flag) {
			sendButton.GetComponent<SendButtonBehavior>().Enable(true);
		} else {
			sendButton.GetComponent<SendButtonBehavior>().Enable(false);
		}
	}

	private void OnDestroy () {
		photoObj = null;
		friendLabel  = null;
		sendButton = null;
		mailRelatedObjects = null;
	}
}
