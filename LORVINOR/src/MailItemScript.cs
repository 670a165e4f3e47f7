/*
 * Shows one received mail and claims its reward. SetMail fills the labels, fetches the sender's
 * Facebook picture when an id is given and turns on one icon for coins, gems or a health pack.
 * Claim credits currency or adds an asset entitlement, each through a one-shot handler that marks
 * the mail claimed on the server, shows an alert and refreshes the mailbox. Claiming a health pack
 * also checks the energy-sent record to mail one back when the sender is off cooldown, and may
 * credit a coin bonus for a quick claim. The mail field is shared by all these callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LORVINOR.Services;
using LORVINOR.Base;
using FENREREN.Collections;
using UnityEngine;
using FENREREN.Core.Analytics;

public class MailItemScript : MonoBehaviour {
	public GameObject photoObj;
	public UILabel senderLabel;
	public UILabel itemNameLabel;
	public UILabel itemDescriptionLabel;
	public UILabel itemDateLabel;

	public GameObject mailCoinIcon;
	public GameObject mailGemIcon;
	public GameObject mailHeartIcon;
	/// <summary>
	/// Set by SetMail; Claim and every handler read it, so SetMail must run first.
	/// </summary>
	private Mail mail;
	public GameObject friendRelatedObjects;

	/// <summary>
	/// Hides the friend-only child objects when the row starts.
	/// </summary>
	void Start() {
		friendRelatedObjects.SetActive(false);
	}
	
	public void SetMail(Mail myMail, string facebookId) {

		mail = myMail;
		senderLabel.text = mail.senderName;
		itemNameLabel.text = mail.itemName;
		itemDescriptionLabel.text = mail.itemDescription;
		itemDateLabel.text = mail.itemDate;
		if(!string.IsNullOrEmpty(facebookId)) {
			GetPhotoTexture(facebookId);
		}
		// Matches are exact; any other itemName, or an asset other than "HealthPack", leaves the
		// icons as they were.
		if(mail.itemName == "Coin") {
			mailCoinIcon.SetActive(true);
			mailGemIcon.SetActive(false);
			mailHeartIcon.SetActive(false);
		} else if(mail.itemName =="Gem") {
			mailCoinIcon.SetActive(false);
			mailGemIcon.SetActive(true);
			mailHeartIcon.SetActive(false);
		} else if(mail.itemName == "asset" && mail.itemData == "HealthPack") {
			mailCoinIcon.SetActive(false);
			mailGemIcon.SetActive(false);
			mailHeartIcon.SetActive(true);
		}
	}

	private void GetPhotoTexture ( string facebookId) {
		PhotoURLHandler.Instance.GetPhotoTexture("https://graph.facebook.com/" + facebookId + "/picture?width=100&height=100", delegate( Texture2D Tex){
			// OnDestroy may have nulled photoObj before the download finishes.
			if(photoObj != null) {
				photoObj.renderer.material.mainTexture = Tex;
				photoObj.renderer.material.shader = Shader.Find("Unlit/Texture");
			}
		});
	}

	/// <summary>
	/// For Coin and Gem, itemData is parsed as the amount, so a non-numeric value throws; for an
	/// asset it is the entitlement name, added with empty parameters. The analytics event is posted
	/// at once, before any result arrives.
	/// </summary>
	private void Claim() {
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);

		if(mail.itemName == "Coin") {
			Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += OnHandleCurrencyClaim;
			Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", int.Parse(mail.itemData));
		} else if(mail.itemName == "Gem") {
			Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += OnHandleCurrencyClaim;
			Singleton<CurrencyCore>.Instance.CreditCurrency("Gem", int.Parse(mail.itemData));
		} else if(mail.itemName == "asset") {
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement += OnHandleEntitlementClaim;
			Singleton<CollectionCore>.Instance.entitlementsHandler.AddEntitlement(mail.itemData, parameters, null);
		}
		
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary ["item"] = mail.itemName;
		AnalyticsManager.Instance.PostEvent ("mail_claim", dictionary);

		
	}

	/// <summary>
	/// An empty currency name counts as failure: an error alert is shown and the spinner hidden.
	/// The handler removes itself on both paths.
	/// </summary>
	private void OnHandleCurrencyClaim (string currenyName, int balance) {
		if(!string.IsNullOrEmpty(currenyName)) {
			Singleton<BaaSManager>.Instance.ClaimMailById(mail.mailId);
			AlertService.Instance.ShowAlertBox(
				Language.Get("LOC_ALERT_OK"), 
				Language.Get("LOC_ALERT_MAIL_CLAIM_TITLE") , 
				currenyName + " " + mail.itemData, 
				AlertSizeType.MID);
			// Looks up the mailbox by object name; a missing object makes this throw.
			GameObject.Find("MailboxController").GetComponent<MailboxController>().Refresh(true);
		} else {
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK")
			                                   , Language.Get("LOC_ALERT_ERROR_TITLE") 
			                                   , Language.Get("LOC_ALERT_MAIL_CLAIM_ERROR_DETAIL")
			                                   , AlertSizeType.MID);
			LoadingSpinner.Instance.DisableLoadingSpinner();
		}
		Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= OnHandleCurrencyClaim;
	}

	private void OnHandleEntitlementClaim (Entitlement obj) {
		if(obj != null) {
			Singleton<BaaSManager>.Instance.ClaimMailById(mail.mailId);
			AlertService.Instance.ShowAlertBox(
				Language.Get("LOC_ALERT_OK"), 
				Language.Get("LOC_ALERT_MAIL_CLAIM_TITLE") , 
				obj.AssetName, 
				AlertSizeType.MID);
			GameObject.Find("MailboxController").GetComponent<MailboxController>().Refresh(true);
			DLog.Log("BaaS CLAIM " + obj.AssetName, DLogColor.CYAN);
			// A claimed health pack asks for this player's energy-sent record toward the sender,
			// answered in HandleOnGetEnergySentData.
			if(obj.AssetName == "HealthPack") {
				Singleton<BaaSManager>.Instance.OnGetEnergySentData += HandleOnGetEnergySentData;
				List<string> users = new List<string>();
				users.Add(mail.senderId);
				Singleton<BaaSManager>.Instance.GetEnergySentData(Singleton<UserCore>.Instance.mUser.UserId, users.ToArray());


				// Example: itemDate 10:00, app time 10:05 and a bonus time of 10 give 5 < 10, so
				// the bonus coins are credited; at exactly 10:10 no bonus is given.
				DateTime result = DateTime.Parse(mail.itemDate, CultureInfo.InvariantCulture);
				TimeSpan diff = Singleton<AppController>.Instance.GetAppTime().GetDateTime() - result;

				int heartBonusTime = int.Parse((string) Singleton<ConfigDataManager>.Instance.GetConfigValue("mail_health_claim_bonus_time"));

				if(diff.TotalMinutes < heartBonusTime) {
					int heartBonus = int.Parse((string) Singleton<ConfigDataManager>.Instance.GetConfigValue("mail_health_claim_bonus_amount"));
					Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", heartBonus);
				}
			}
		} else {
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK")
			                                   , Language.Get("LOC_ALERT_ERROR_TITLE") 
			                                   , Language.Get("LOC_ALERT_MAIL_CLAIM_ERROR_DETAIL")
			                                   , AlertSizeType.MID);
			LoadingSpinner.Instance.DisableLoadingSpinner();
		}

		Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= OnHandleEntitlementClaim;
	}

	/// <summary>
	/// With no records at all a health pack is sent back. With records it is sent only when the
	/// sender has an entry whose cooldown has ended; e.g. sent 09:00, timer 60, app time 10:00
	/// compares &lt;= 0 and sends.
	/// </summary>
	private void HandleOnGetEnergySentData (Dictionary<string, object> data) {
		bool sendHealthPack = true;

		Singleton<BaaSManager>.Instance.OnGetEnergySentData -= HandleOnGetEnergySentData;

		if( data != null && data.Count > 0){
			sendHealthPack = false;

			// Rebuilt on each reply; Add throws if two records share a receiverId.
			Dictionary<string, string> energySentDictionary = new Dictionary<string, string>();
			energySentDictionary.Clear();
			foreach (KeyValuePair<string,object> energy in data) {
				Dictionary<string, object> userData = energy.Value as Dictionary<string, object>;
				if(userData.ContainsKey("receiverId") && userData.ContainsKey("sentTime")) {
					energySentDictionary.Add((string)userData["receiverId"], (string)userData["sentTime"]);
				}
			}

			if(energySentDictionary.ContainsKey(mail.senderId)) {
				string timeStr = energySentDictionary[mail.senderId];
				DateTime result = DateTime.Parse(timeStr, CultureInfo.InvariantCulture);
				int energyTimer  = int.Parse((string) Singleton<ConfigDataManager>.Instance.GetConfigValue("energy_send_timer"));
				DateTime addedTime = result.AddMinutes((double)energyTimer);
				
				if(DateTime.Compare(addedTime , Singleton<AppController>.Instance.GetAppTime().GetDateTime()) <= 0) {
					sendHealthPack = true;
				}
			}
		}

		if(sendHealthPack) {
			// Mails a health pack to the sender and stores the send time right away, without
			// waiting for the mail reply as FriendItemScript does.
			Singleton<BaaSManager>.Instance.AddMailToUser(Singleton<UserCore>.Instance.mUser.UserId, 
				                                              Singleton<UserCustomData>.Instance.screenName, 
				                                              mail.senderId, 
				                                              "asset", 
				                                              "HealthPack", 
				                                              Language.Get("LOC_MAIL_HEALTHPACK_MESSAGE"),
				                                              Singleton<AppController>.Instance.GetAppTime().GetDateTime().ToString(CultureInfo.InvariantCulture));

			Singleton<BaaSManager>.Instance.SetEnergySentTime(Singleton<UserCore>.Instance.mUser.UserId, mail.senderId, Singleton<AppController>.Instance.GetAppTime().GetDateTime().ToString(CultureInfo.InvariantCulture));
		}
	}

	private void OnDestroy () {
		photoObj = null;
		senderLabel  = null;
		itemNameLabel  = null;
		itemDescriptionLabel = null;
		itemDateLabel = null;
		mailCoinIcon = null;
		mailGemIcon = null;
		mailHeartIcon = null;
		friendRelatedObjects = null;
	}
}
