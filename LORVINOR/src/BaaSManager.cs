/*
 * Exposes game-level operations on the User, Mail, EnergySent and PVP tables of a cloud data store
 * component on the same GameObject. Each request method builds filter conditions or a JsonObject
 * payload and starts one of the store's coroutines, passing one of the events to receive the
 * reply. Callers therefore subscribe to the matching event before calling. Reads select matching
 * objects sorted by objectId, some capped by a config value. Writes either update one object by
 * id, add a new object, or upsert on a key filter.
 */
using LORVINOR.Base;
using Services.CDS;
using System;
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Services;

[Prefab("BaaSManager")]
public class BaaSManager : Singleton<BaaSManager>
{
    public const string SYSTEM_MAIL_ID = "0";
    public const string SYSTEM_MAIL_NAME = "Muncher";

    /// <summary>
    /// Fetched in Awake from this same GameObject; every request goes through it, so no method here
    /// works before Awake has run.
    /// </summary>
    private BaaSCloudDataStoreService baaS;

    /// <summary>
    /// Each event's current delegate value is passed to the coroutine when a request starts, so a
    /// handler added afterwards does not receive that reply, and an event with no subscribers is
    /// passed as null.
    /// </summary>
    public event Action <string>OnLogin;
    public event Action <string>OnLogout;
    public event Action <string>OnLogoutError;
    public event Action <Dictionary<string, object>>OnGetUsers;
    public event Action <Dictionary<string, object>>OnGetFriends;
    public event Action <Dictionary<string, object>>OnGetFriendsDebug;
    public event Action <Dictionary<string, object>>OnCreateUser;
    public event Action <Dictionary<string, object>>OnGetMail;
    public event Action <Dictionary<string, object>>OnAddMail;
    public event Action <Dictionary<string, object>>OnGetEnergySentData;
    public event Action <Dictionary<string, object>>OnGetPVPData;
    public event Action <Dictionary<string, object>>OnUpdatePVPData;
    public event Action <Dictionary<string, object>>OnSetEnergySentData;
    public event Action <string>OnUpdateUnlockedPets;
    public event Action <string>OnClaimMail;
    public event Action <string>OnUpdateUserProgression;


    /// <summary>
    /// Points the store at the AppConfig endpoint and credentials, then lets GameObjectRemoveHelper
    /// decide whether this object is a duplicate; only an instance that survives that check is kept
    /// across scene loads.
    /// </summary>
    void Awake()
    {
        baaS = GetComponent<BaaSCloudDataStoreService>();
		baaS.CloudStoreUri = AppConfig.BaaSUrl;
		baaS.Username = AppConfig.BaaSLoginUserName;
		baaS.Password = AppConfig.BaaSLoginPassword;

        if (GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "BaaSManager"))
        {
            return;
        }
        DLog.Log("BaaSManager On", DLogColor.YELLOW);
		DontDestroyOnLoad(gameObject);
    }

    /**
     *  ICloudDataStoreServiceConditions
     */
    public ICloudDataStoreServiceConditions NewConditions()
	{
		// Each factory call returns a new object, so conditions and filters built for one request
		// are never shared with another.
		return new BaaSCloudDataStoreServiceConditions();
	}

    /**
     *  ICloudDataStoreCombinationFilter
     */
    public ICloudDataStoreCombinationFilter NewCombinationFilter() {
		return new BaaSCloudDataStoreCombinationFilter();
	}

    /**
     *  ICloudDataStoreComparisonFilter
     */
    public ICloudDataStoreComparisonFilter NewComparisonFilter() {
		return new BaaSCloudDataStoreComparisonFilter();
	}

    /////// FUNCTIONALITY ///////

    //////// USERS /////////

    public bool IsLoggedIn() {
        return baaS.IsLoggedIn();
    }

    public void Login() {
        // The login reply arrives through OnLogin; IsLoggedIn reads the store's own state rather
        // than anything kept here.
        StartCoroutine(baaS.Login(OnLogin));
    }

    /// <summary>
    /// Fetches every User whose fenrerenId is among userIds, sorted by objectId and with no limit.
    /// The string array is cast to object[] through array covariance, which passes the same array
    /// without copying it.
    /// </summary>
    public void GetUsersById(string[] userIds)
    {
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewComparisonFilter ()
			.Set("fenrerenId", FilterComparison.ContainsAnyOf, (object[])userIds)
		};
        StartCoroutine(baaS.SelectObjectsFromStore("User", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending), OnGetUsers));
    }

     /// <summary>
     /// int.Parse throws if the friend_limit config value is missing or is not an integer, and no
     /// request is started in that case.
     /// </summary>
     public void GetUsersByFriendId(string[] friendIds)
    {
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewComparisonFilter ()
			.Set("fbId", FilterComparison.ContainsAnyOf, (object[])friendIds)
		};
        int friendLimit = int.Parse((string)ConfigDataManager.Instance.GetConfigValue("friend_limit"));
        // Friends are matched on fbId, not fenrerenId, and capped at the "friend_limit" config value,
        // sorted by objectId so the cap keeps a stable subset.
        StartCoroutine(baaS.SelectObjectsFromStore("User", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending).Limit(friendLimit), OnGetFriends));
    }

     /// <summary>
     /// Runs the same query as GetUsersByFriendId and differs only in the event that gets the
     /// result, so a debug listener never triggers OnGetFriends handlers.
     /// </summary>
     public void GetUsersByFriendIdDebug(string[] friendIds)
    {
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewComparisonFilter ()
			.Set("fbId", FilterComparison.ContainsAnyOf, (object[])friendIds)
		};
        int friendLimit = int.Parse((string)ConfigDataManager.Instance.GetConfigValue("friend_limit"));
        StartCoroutine(baaS.SelectObjectsFromStore("User", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending).Limit(friendLimit), OnGetFriendsDebug));
    }

    /// <summary>
    /// The filter is an And combination around a single fenrerenId equality, and the payload
    /// carries fenrerenId, fbId and fbName; the reply goes to OnCreateUser.
    /// </summary>
    public void CreateUserById(string userId, string fbId, string fbName)
    {
		ICloudDataStoreFilter[] filterA = {
			NewComparisonFilter ().Set("fenrerenId", FilterComparison.EqualTo, userId)
		};
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewCombinationFilter ().And(filterA)
		};
		JsonObject data = JsonObject.Create ("{}").Item ("fenrerenId", userId).Item ("fbId", fbId).Item ("fbName", fbName);
        // An upsert matched on fenrerenId, so calling this again for the same user updates that record
        // instead of adding a second one.
        StartCoroutine(baaS.UpsertObjectInStore ("User", NewConditions().Where(filters [0]).Sort("objectId", SortOrder.Ascending), data, OnCreateUser));
    }

    /// <summary>
    /// Sends only level and sublevel, both as strings, to the User object identified by userId;
    /// other fields are not in the payload.
    /// </summary>
    public void UpdateUserProgression(string userId, string level, string sublevel)
    {
        JsonObject data = JsonObject.Create("{}").Item ("level", level).Item ("sublevel", sublevel);
        StartCoroutine(baaS.UpdateObjectInStore("User", userId, data, OnUpdateUserProgression));
    }

    /// <summary>
    /// The whole list is sent as one value under "Pets", and the reply arrives through
    /// OnUpdateUnlockedPets.
    /// </summary>
    public void UpdateUserUnlockedPets(string userId, List<object> unlockedPets)
    {
        JsonObject data = JsonObject.Create("{}").Item ("Pets", unlockedPets);
        StartCoroutine(baaS.UpdateObjectInStore("User", userId, data, OnUpdateUnlockedPets));
    }

    public void UpdateTutorialProgression(string userId, List<object> tutorial)
    {
        Debug.LogError("updateing tutorial to baas");
        JsonObject data = JsonObject.Create("{}").Item("Tutorials", tutorial);
        StartCoroutine(baaS.UpdateObjectInStore("User", userId, data, OnUpdateUnlockedPets));
    }

    /////// MAILS ///////

    public void GetMailById(string userId)
    {
		// Both conditions must hold, so only this receiver's unclaimed mail is fetched. The result
		// is capped by the mail_limit config value and sorted by objectId, so an over-full mailbox
		// returns the same subset each time.
		ICloudDataStoreFilter[] filterA = {
			NewComparisonFilter ().Set("receiverId", FilterComparison.EqualTo, userId),
            NewComparisonFilter ().Set("claimed", FilterComparison.EqualTo, false)
		};
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewCombinationFilter ().And(filterA)
		};
        int mailLimit = int.Parse((string)ConfigDataManager.Instance.GetConfigValue("mail_limit"));
        StartCoroutine(baaS.SelectObjectsFromStore("Mail", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending).Limit(mailLimit), OnGetMail));
    }

    /// <summary>
    /// Each call adds a new Mail object, so calling twice creates two mails. The mail starts with
    /// claimed false, so GetMailById returns it until ClaimMailById changes that flag.
    /// </summary>
    public void AddMailToUser(string senderId, string senderName, string receiverId, string itemName, string itemData, string itemDescription, string itemDate)
    {
        JsonObject data = JsonObject.Create ("{}")
            .Item ("senderId", senderId)
            .Item ("senderName", senderName)
            .Item ("receiverId", receiverId)
            .Item ("itemName", itemName)
            .Item ("itemData", itemData)
            .Item ("itemDescription", itemDescription)
            .Item ("itemDate", itemDate)
            .Item ("claimed", false);

        StartCoroutine(baaS.AddObjectToStore ("Mail", data, OnAddMail));
    }

    /// <summary>
    /// Setting claimed to true on this Mail object takes it out of later GetMailById results.
    /// </summary>
    public void ClaimMailById(string mailId)
    {
        JsonObject data = JsonObject.Create("{}").Item ("claimed", true);
        StartCoroutine(baaS.UpdateObjectInStore("Mail", mailId, data, OnClaimMail));
    }

    // ENERGY SENT TIMERS //
    /// <param name="senderId"> The ID of the player SENDING the energy</param>
    /// <param name="receiverIds"> An array of IDs of players THAT RECIEVED the energy</param>
    public void GetEnergySentData(string senderId, string[] receiverIds)
    {
		// Selects this sender's EnergySent records for any of the listed receivers, with no limit.
		ICloudDataStoreFilter[] filterA = {
			NewComparisonFilter ().Set("senderId", FilterComparison.EqualTo, senderId),
            NewComparisonFilter ().Set("receiverId", FilterComparison.ContainsAnyOf, receiverIds)
		};
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewCombinationFilter ().And(filterA)
		};
        StartCoroutine(baaS.SelectObjectsFromStore("EnergySent", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending), OnGetEnergySentData));
    }

    /// <summary>
    /// Upserts on the sender and receiver pair, so each pair keeps one record whose sentTime is
    /// overwritten; sentTime is stored as the text given.
    /// </summary>
    public void SetEnergySentTime(string senderId, string receiverId, string sentTime)
    {
		ICloudDataStoreFilter [] filterA = {
			NewComparisonFilter ().Set("senderId", FilterComparison.EqualTo, senderId),
			NewComparisonFilter ().Set("receiverId", FilterComparison.EqualTo, receiverId)
		};
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter> {
			NewCombinationFilter().And(filterA)
		};
		JsonObject data = JsonObject.Create ("{}")
			.Item ("senderId", senderId)
			.Item ("receiverId", receiverId)
			.Item ("sentTime", sentTime);
        StartCoroutine(baaS.UpsertObjectInStore ("EnergySent", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending), data, OnSetEnergySentData));
    }

    /*** PVP ***/

    public void GetPVPData(string fenrerenId)
    {
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewComparisonFilter ().Set("fenrerenId", FilterComparison.EqualTo, fenrerenId)
		};

        // Fetches the PVP row whose fenrerenId matches, and the result goes to OnGetPVPData.
        StartCoroutine(baaS.SelectObjectsFromStore("PVP", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending), OnGetPVPData));
    }

    /// <summary>
    /// Reads each stat from stats once and stores them under pvp_ names; winStreak is stored as
    /// pvp_streak.
    /// </summary>
    public void UpdatePVPData(string fenrerenId, PVPStats stats)
    {
		List<ICloudDataStoreFilter> filters = new List<ICloudDataStoreFilter>
		{
			NewComparisonFilter ().Set("fenrerenId", FilterComparison.EqualTo, fenrerenId)
		};

		JsonObject data = JsonObject.Create ("{}")
            .Item("fenrerenId", fenrerenId)
			.Item("pvp_rank", stats.rank)
            .Item("pvp_rating", stats.rating)
            .Item("pvp_wins", stats.wins)
            .Item("pvp_losses", stats.losses)
            .Item("pvp_ties", stats.ties)
            .Item("pvp_streak", stats.winStreak);
        // Upsert on fenrerenId keeps a single PVP row per player; every stat is written together on
        // each update.
        StartCoroutine(baaS.UpsertObjectInStore ("PVP", NewConditions().Where(filters[0]).Sort("objectId", SortOrder.Ascending), data, OnUpdatePVPData));
    }

    /**
     *  LOGOUT
     */
    public void Logout ()
    {
        // The only request with a separate error event: success goes to OnLogout and failure to
        // OnLogoutError.
        StartCoroutine(baaS.Logout(OnLogout, OnLogoutError));
    }
}
