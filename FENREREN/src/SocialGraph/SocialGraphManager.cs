/*
 * Handles a player's social graph through a single shared instance that does two kinds of work.
 * Address-book work goes out as named messages through FENRERENBridge. The replies come back
 * asynchronously as "SOCIAL" messages from GroupMonitorServiceHandler, and BridgeRequestHandler
 * routes them to the Report methods. Contact requests wait in a callback queue, and only one
 * permission-and-load round runs at a time; a denial or an "L" reply answers the oldest caller and
 * then starts the next round if others are waiting. Friend, invitation and blocklist calls build a
 * request dictionary where needed and run a SocialGraphController coroutine through FENRERENMain,
 * handing the caller's callback straight through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FENREREN.Core;
using FENREREN.Core.Utils;
using FENREREN.Core.Users;

using FENREREN.Core.Network;
using FENREREN.Core.GroupMonitorService;
using FENREREN.Lib.MiniJSON;

namespace FENREREN.SocialGraph
{
internal class SocialGraphManager
    {
        /// <summary>
        /// Selects which JSON array and field the parse methods read: Email reads the "emails"
        /// array and field "e", Phone reads the "phones" array and field "m".
        /// </summary>
        internal enum ContactType
        {
            Email,
            Phone
        }
        /// <summary>
        /// These keys name the lists in request bodies sent to the controller; SG_EMAIL and
        /// SG_PHONE also name the arrays read back from address-book replies.
        /// </summary>
        private const string SG_FACEBOOK = "facebookIds";
        private const string SG_EMAIL = "emails";
        private const string SG_PHONE = "phones";

        private static SocialGraphManager sInstance = null;

        private SocialGraphController mController;

        /// <summary>
        /// Each event is a thin wrapper over the matching internal invoker field, so adding through
        /// the event or assigning the field changes the same delegate chain.
        /// </summary>
        private event EventHandler<AddressBookPermissionArgs> OnABPermissionResponse
        {
            add { ABPermissionResponseInvoker += value; }
            remove { ABPermissionResponseInvoker -= value; }
        }
        private event EventHandler<LoadFriendsArgs> OnLoadABPhoneNumber
        {
            add { ABPhoneNumberInvoker += value; }
            remove { ABPhoneNumberInvoker -= value; }
        }
        private event EventHandler<LoadFriendsArgs> OnLoadABEmail
        {
            add { ABEmailInvoker += value; }
            remove { ABEmailInvoker -= value; }
        }
        internal event EventHandler<LoadFriendsArgs> OnLoadFriendsFromAB
        {
            add { LoadFriendsFromABInvoker += value; }
            remove { LoadFriendsFromABInvoker -= value; }
        }
        internal event EventHandler<LoadFriendsArgs> OnLoadFriendsFromFB
        {
            add { LoadFriendsFromFBInvoker += value; }
            remove { LoadFriendsFromFBInvoker -= value; }
        }

        /// <summary>
        /// Handler chains that the event accessors add to and remove from;
        /// ReportAddressBookAccessPermission invokes ABPermissionResponseInvoker directly.
        /// </summary>
        internal EventHandler<AddressBookPermissionArgs> ABPermissionResponseInvoker;
        internal EventHandler<LoadFriendsArgs> ABPhoneNumberInvoker;
        internal EventHandler<LoadFriendsArgs> ABEmailInvoker;
        internal EventHandler<LoadFriendsArgs> LoadFriendsFromABInvoker;
        internal EventHandler<LoadFriendsArgs> LoadFriendsFromFBInvoker;

		/// <summary>
		/// FIFO queue of pending contact requests, where index 0 is the request the current round
		/// will answer; getContactInProgress stays true while a round is in flight so that later
		/// callers only enqueue.
		/// </summary>
		private List<Action<List<string>, List<string>, FENRERENError>> abcCallback = new List<Action<List<string>, List<string>, FENRERENError>> ();
        private bool getContactInProgress = false;

        /// <summary>
        /// Separator between the pieces of the load-friends reply; see
        /// ReportLoadFriendsFromAddressBook.
        /// </summary>
        private string[] stringSeparators = new string[] {"<split>"};

/// <summary>
/// Subscribing to "SOCIAL" here is what lets bridge replies reach BridgeRequestHandler; Instance
/// builds this object only when none exists yet.
/// </summary>
private  SocialGraphManager()
        {
            Logger.I ("Social Graph is on");
            mController = new SocialGraphController ();
            GroupMonitorServiceHandler.Instance.Subscribe ("SOCIAL", BridgeRequestHandler);
        }

/// <summary>
/// Created on first access, so the "SOCIAL" subscription starts then rather than at load time.
/// </summary>
public static SocialGraphManager Instance {
            get {
                if (sInstance == null) {
                    sInstance = new SocialGraphManager ();
                }
                return sInstance;
            }
        }



        /// <summary>
        /// Dispatches on the "method" entry. "args" is converted to a bool for the two permission
        /// replies and cast to a string for the two contact replies, and unknown method names fall
        /// through with no effect.
        /// </summary>
        private void BridgeRequestHandler(GMSMessage value){
            string method = (string)value.Info ["method"];

            if(method.Equals("OnGetPermissionStatus")){
                SocialGraphManager.Instance.ReportAddressBookAccessPermission(Convert.ToBoolean(value.Info["args"]));
            }else if (method.Equals("OnAskPermissionResponsed")){
                SocialGraphManager.Instance.ReportAskPermissionRequest(Convert.ToBoolean(value.Info["args"]));
            }else if(method.Equals("OnSynchronizeContactsComplete")){
                SocialGraphManager.Instance.ReportContactInfoFromAB((string)value.Info["args"]);
            }else if(method.Equals("OnLoadFriendsFromAddressBookComplete")){
                SocialGraphManager.Instance.ReportLoadFriendsFromAddressBook((string)value.Info["args"]);
            }

        }

        /// <summary>
        /// The native side answers with "OnGetPermissionStatus", which ends in
        /// ReportAddressBookAccessPermission.
        /// </summary>
        private void CheckAccessToAddressbook() {
       
            FENRERENBridge.Instance.SendMessage ("GetContactAccessPermissionStatus", null);
		
		}
	
		/// <summary>
		/// Wraps the permission flag in AddressBookPermissionArgs and raises it to the
		/// ABPermissionResponseInvoker subscribers.
		/// </summary>
		internal void ReportAddressBookAccessPermission(bool permission) {
			AddressBookPermissionArgs newArgs = new AddressBookPermissionArgs ();
			newArgs.permission = permission;

            ABPermissionResponseInvoker (this, newArgs);

        }
			
		/// <summary>
		/// The flag is sent as the message payload; the reply arrives as
		/// "OnSynchronizeContactsComplete" and is routed to ReportContactInfoFromAB.
		/// </summary>
		internal void SynchronizeContacts(bool enableAddressBookChangeCallback) {            
            FENRERENBridge.Instance.SendMessage("SynchronizeContacts", enableAddressBookChangeCallback);
        }
		
        private void LoadFriendsPhoneNumbersFromAddressbook() {
            FENRERENBridge.Instance.SendMessage("GetAddressBookPhoneList", null);
        }
		
        /// <summary>
        /// Loads friends from addressbook using email addresses
        /// </summary>
        private void LoadFriendsEmailAddrFromAddressbook() {
            FENRERENBridge.Instance.SendMessage("GetAddressBookEmailList", null);
        }

        internal void ReportContactInfoFromAB(string responseString)
        {
           
        }

        /// <summary>
        /// Example: two calls arrive before any reply. Both callbacks are queued, but only the
        /// first call sends AskContactAccessPermission, and the second is served after the first
        /// round finishes.
        /// </summary>
        internal void GetContactFromAddressbook(Action<List<string>, List<string>, FENRERENError> callback){
			abcCallback.Add(callback);
			if(getContactInProgress == false) {
				getContactInProgress = true;
				RequestAccessToAddressbook();
			}
		}

		/// <summary>
		/// The native reply arrives as "OnAskPermissionResponsed" and is routed to
		/// ReportAskPermissionRequest.
		/// </summary>
		private void RequestAccessToAddressbook() {
            FENRERENBridge.Instance.SendMessage("AskContactAccessPermission", null);
		}

		/// <summary>
		/// If permission is granted, the bridge is asked to load contacts, and the reply comes back
		/// as "OnLoadFriendsFromAddressBookComplete". If it is denied, the oldest caller gets three
		/// nulls and is dequeued, then permission is asked again for the next waiting caller, or
		/// the in-progress flag clears when the queue is empty.
		/// </summary>
		internal void ReportAskPermissionRequest(bool permission) {
			if (permission) {
                FENRERENBridge.Instance.SendMessage("LoadFriendsFromAddressBook", null);
			} else {
				abcCallback [0] (null, null, null);
				abcCallback.RemoveAt (0);
				if (abcCallback.Count > 0) {
					RequestAccessToAddressbook ();
				} else {
					getContactInProgress = false;
				}
			}
		}

		/// <summary>
		/// The reply is expected as "L", then the phone JSON, then the e-mail JSON, joined by
		/// "&lt;split&gt;". Empty pieces are kept by the split. A reply whose first piece is not
		/// "L" is ignored, leaving the queue and the in-progress flag as they were.
		/// </summary>
		internal void ReportLoadFriendsFromAddressBook(string responseString)
        {
			// StringSplitOptions.None keeps empty pieces, so the phone and e-mail JSON stay at
			// positions 1 and 2. For example, "L<split><split>{...}" splits into ["L", "",
			// "{...}"], which yields an empty phone list and parsed e-mails.
			string[] responseStringArray = responseString.Split (stringSeparators, StringSplitOptions.None);

			if (responseStringArray [0].CompareTo ("L") == 0) {
				List<string> phoneNumbers = ParseArrayFromABString (responseStringArray [1], ContactType.Phone);
				List<string> emails = ParseArrayFromABString (responseStringArray [2], ContactType.Email);

				// The callback runs before it is removed, with a null error on success; after
				// removal the next queued request starts its own permission round.
				abcCallback [0] (phoneNumbers, emails, null);
				abcCallback.RemoveAt (0);

				if (abcCallback.Count > 0) {
					RequestAccessToAddressbook ();
				} else {
					getContactInProgress = false;
				}
			}
        }

        /// <summary>
        /// Null lists are left out of the body. Each Phone becomes a {countryCode, number}
        /// dictionary, so one phone with CountryCode "44" and Number "123" gives phones:
        /// [{countryCode: "44", number: "123"}].
        /// </summary>
        internal void AddAddressbookFriends(string userId, List<Phone> phoneNumber, List<string> emails, Action<List<Friend>, FENRERENError> callback)
        {
			Dictionary<string, object> postData = new Dictionary<string, object>();
			if (emails != null) {
				postData.Add (SG_EMAIL, emails);
			}
			if (phoneNumber != null) {
				List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
				foreach (var phone in phoneNumber) {
					list.Add(new Dictionary<string, string> { { "countryCode", phone.CountryCode }, {"number", phone.Number } });
				}
				postData.Add (SG_PHONE, list);
			}

			FENRERENMain.StartCoroutine (mController.LoadFriends (userId, postData, callback));
        }

        /// <summary>
        /// The ids are posted under "facebookIds" as given, with no null check, and go through the
        /// same LoadFriends call as address-book friends.
        /// </summary>
        internal void AddFacebookFriends(string userId, List<string> facebookIds, Action<List<Friend>, FENRERENError> callback)
        {
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add (SG_FACEBOOK, facebookIds);
			FENRERENMain.StartCoroutine (mController.LoadFriends (userId, postData, callback));
        }


        internal void GetFriendById(string userId, string friendUserId, Action<List<Friend>, FENRERENError> callback) {
			FENRERENMain.StartCoroutine (mController.GetFriendByIdFromFENRERENEcosystem (userId, friendUserId, callback));	
        }

        internal void GetAllFriends(string profileId, Action<List<Friend>, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.GetFriendsFromFENRERENEcosystem (profileId, callback));
        }

		internal void RemoveFriend(string profileId, string friendProfileId, Action<List<Friend>, FENRERENError> callback) {
			FENRERENMain.StartCoroutine (mController.RemoveFriendFromFENRERENEcosystem (profileId, friendProfileId, callback));	
		}

        /// <summary>
        /// The target id is sent as "friendId", and "custom" is added only when it is not null.
        /// </summary>
        internal void SendInvitation(string profileId, string friendProfileId, Dictionary<string, object> custom, Action<Invitation, FENRERENError> callback)
        {
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("friendId", friendProfileId);
			if (custom!=null) {
				args.Add ("custom", custom);
			}
			FENRERENMain.StartCoroutine (mController.SendInvitation (profileId, args, callback));
        }
		
        /// <summary>
        /// The body carries action "accept" along with the invitation id passed separately.
        /// </summary>
        internal void AcceptInvitation(string profileId, string invitationId, Action<Invitation, FENRERENError> callback)
        {
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("action", "accept");
			FENRERENMain.StartCoroutine (mController.AcceptInvitation (profileId, invitationId, args, callback));
        }

        /// <summary>
        /// Declining and revoking call the same controller method with the same arguments, so the
        /// two requests are identical.
        /// </summary>
        internal void DeclineInvitation(string profileId, string invitationId, Action<Invitation, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.DeclineOrRevokeInvitation (profileId, invitationId, callback));
        }
		
        internal void RevokeInvitation(string profileId, string invitationId, Action<Invitation, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.DeclineOrRevokeInvitation (profileId, invitationId, callback));
        }
		
        internal void GetSentInvitations(string profileId, Action<List<Invitation>, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.GetSentInvitations (profileId, callback));
        }

        internal void GetReceivedInvitations(string profileId, Action<List<Invitation>, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.GetReceivedInvitations (profileId, callback));
        }

        /// <summary>
        /// The person to block is sent in the body as "blockId", while unblocking passes the id
        /// directly to the controller.
        /// </summary>
        internal void BlockPerson(string profileId, string friendProfileId, Action<List<string>, FENRERENError> callback)
        {
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("blockId", friendProfileId);
			FENRERENMain.StartCoroutine (mController.BlockPerson (profileId, args, callback));
        }

        internal void RemovePersonFromBlocklist(string profileId, string friendProfileId, Action<List<string>, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.RemovePersonFromBlocklist (profileId, friendProfileId, callback));
        }

        internal void GetBlocklist(string profileId, Action<List<string>, FENRERENError> callback)
        {
			FENRERENMain.StartCoroutine (mController.GetBlocklist (profileId, callback));
        }

        /// <summary>
        /// Returns ("f", value) pairs, where the value is field "e" or "m" depending on the type; a
        /// null or empty string gives an empty list without parsing.
        /// </summary>
        private List<KeyValuePair<string, string>> ParseListFromABString(string jsonString, ContactType type) {

			List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

			if (!string.IsNullOrEmpty(jsonString)) {
				IDictionary response = (IDictionary)Json.Deserialize (jsonString);
				IList list = (IList)response [type == ContactType.Email ? SG_EMAIL : SG_PHONE];
				foreach (var item in list) {
					IDictionary pair = (IDictionary)item;
					result.Add (new KeyValuePair<string, string> (pair ["f"].ToString (), pair [type == ContactType.Email ? "e" : "m"].ToString ()));
				}
			}

			return result;
		}

		/// <summary>
		/// Like ParseListFromABString, but keeps only the "e" or "m" values, so the callback
		/// receives bare e-mail addresses or numbers.
		/// </summary>
		private List<string> ParseArrayFromABString(string jsonString, ContactType type) {

			List<string> result = new List<string>();

			if (!string.IsNullOrEmpty(jsonString)) {
				IDictionary response = (IDictionary)Json.Deserialize (jsonString);
				IList list = (IList)response [type == ContactType.Email ? SG_EMAIL : SG_PHONE];
				foreach (var item in list) {
					IDictionary pair = (IDictionary)item;
					result.Add (pair [type == ContactType.Email ? "e" : "m"].ToString ());
				}
			}

			return result;
		}

	}

    internal class SocialGraphArgs
    {
    }

    /// <summary>
    /// Carries the permission flag that ReportAddressBookAccessPermission raises to subscribers.
    /// </summary>
    internal class AddressBookPermissionArgs : EventArgs
    {
        public bool permission {get;set;}
    }

    /// <summary>
    /// Adds no members to ResponseEventArgs; it is the payload type of the friend-loading events.
    /// </summary>
    internal class LoadFriendsArgs : ResponseEventArgs
    {

    }

}
