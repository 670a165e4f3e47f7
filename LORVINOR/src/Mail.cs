/*
 * A mail item built from a server dictionary and turned back into one, with checks on the item
 * type and on the mail's age against a configured expiration.
 */
using System;
using System.Collections.Generic;
using LORVINOR.Base;
using UnityEngine;
using FENREREN.Core.Analytics;
using FENREREN.Lib.JsonUtil;


public class Mail  {
	public string senderName;
	public string senderId;
	public string receiverId;
	public string itemName;
	public string itemData;
	public string itemDescription;
	public string itemDate;
	public string mailId;
	
	/// <summary>
	/// Every key must be present. A missing key throws KeyNotFoundException, and a non-string value
	/// throws InvalidCastException. objectId is read as an int and kept as text.
	/// </summary>
	public Mail(Dictionary<string, object> data) {
		senderId = (string) data["senderId"];
		mailId = JsonUtil.GetIntValue (data,"objectId").ToString();
		senderName = (string) data["senderName"];
		receiverId = (string) data["receiverId"];
		itemName = (string) data["itemName"];
		itemData = (string) data["itemData"];
		itemDescription = (string) data["itemDescription"];

		itemDate = (string) data["itemDate"];


	}
	
	public Dictionary<string, object> ToData() {
		var data = new Dictionary<string, object>();
		
		// int.Parse reverses the constructor's ToString, so ToData gives objectId back as an int.
		data["objectId"] = int.Parse(mailId); 
		data["senderId"] = senderId; 
		data["receiverId"] = receiverId; 
		data["senderName"] = senderName; 
		data["itemName"] = itemName; 
		data["itemData"] = itemData; 
		data["itemDescription"] = itemDescription;
		data["itemDate"] = itemDate;
		
		return data;
	}
	
	public bool IsValid() {
		// Case-sensitive: only exactly "asset", "Coin" and "Gem" pass.
		if(itemName != "asset" &&
		   itemName != "Coin" &&
		   itemName != "Gem") {
			DLog.Log ("Bad mail: " + itemDescription + " - " + itemData);
			return false;
		}
		return true;
	}
	
	
	public bool IsExpired() {
		// Parsed with the current culture. A date that cannot be parsed throws FormatException.
		DateTime result = DateTime.Parse(itemDate);
		TimeSpan diff = Singleton<AppController>.Instance.GetAppTime().GetDateTime() - result;
		int mailExpiration = int.Parse((string) Singleton<ConfigDataManager>.Instance.GetConfigValue("mail_expiration"));
		// diff.Days counts whole days. With an expiration of 7, a mail 6 days 23 hours old is kept
		// and one exactly 7 days old expires. A future date gives negative days and never expires.
		if(diff.Days >= mailExpiration) {
			return true;
		}
		return false;
	}
}
