/*
 * Gives one user a set of social-graph operations: friends from the address book or Facebook,
 * invitations, blocking and profile lookup. Each public method checks its arguments and then
 * forwards the request to SocialGraphManager.Instance or UserManager.Instance, with the stored
 * user id as the acting user. Results come back through the caller's callback, not as return
 * values. The profile lookup chains two callbacks: it first resolves the user, then fetches every
 * profile and reports once all the replies have arrived.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using FENREREN.Core;
using FENREREN.Core.Users;

#pragma warning disable 618,1591

namespace FENREREN.SocialGraph
{
	[Serializable()]
	public class Social : FENRERENSerializableData
	{
		/// <summary>
		/// Id of the acting user, sent as the first argument of each manager call; methods that
		/// also take a userId parameter use this.userId for the actor and the parameter for the
		/// other person.
		/// </summary>
		private string userId;

		internal Social (string userId)
		{
			this.userId = userId;
		}

		internal Social(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#region Addressbook and Friends management functions

		public void GetContactsFromAddressbook (Action<List<string>, List<string>, FENRERENError> callback)
		{
			SocialGraphManager.Instance.GetContactFromAddressbook (callback);
		}

		public void AddAddresbookFriends (List<Phone> phoneNumber, List<string> emails, Action<List<Friend>, FENRERENError> callback)
		{
			// Throws only when both lists are null; a call with just one of them null still
			// reaches the manager.
			if (phoneNumber == null && emails == null)
				throw new ArgumentNullException();

			SocialGraphManager.Instance.AddAddressbookFriends (userId, phoneNumber, emails, callback);
		}

		public void AddFacebookFriends (List<string> facebookIds, Action<List<Friend>, FENRERENError> callback)
		{
			if (facebookIds == null)
				throw new ArgumentNullException ("facebookIds");

			SocialGraphManager.Instance.AddFacebookFriends (userId, facebookIds, callback); 
		}

		public void GetAllFriends (Action<List<Friend>, FENRERENError> callback)
		{
			SocialGraphManager.Instance.GetAllFriends (userId, callback);
		}

		/// <summary>
		/// The userId parameter hides the field here, so this.userId is the requesting user and
		/// userId is the friend being looked up.
		/// </summary>
		public void GetFriendById (string userId, Action<List<Friend>, FENRERENError> callback)
		{
			if (userId == null)
				throw new ArgumentNullException ("userId");

			SocialGraphManager.Instance.GetFriendById (this.userId, userId, callback);
		}

		public void RemoveFriend (string userId, Action<List<Friend>, FENRERENError> callback)
		{
			if (userId == null)
				throw new ArgumentNullException ("userId");

			SocialGraphManager.Instance.RemoveFriend (this.userId, userId, callback);
		}

		#endregion

		#region Invitation management functions

		public void SendInvitation( string userId, Action<Invitation, FENRERENError> callback )
		{
			if (userId == null)
				throw new ArgumentNullException ("userId");

			// Same request as the overload below, with null passed as the custom data.
			SocialGraphManager.Instance.SendInvitation( this.userId, userId, null, callback );
		}

		public void SendInvitation(string userId, Dictionary<string, object> custom, Action<Invitation, FENRERENError> callback)
		{
            if (userId == null)
                throw new ArgumentNullException("userId");

            SocialGraphManager.Instance.SendInvitation(this.userId, userId, custom, callback);
		}

		public void AcceptInvitation( string invitationId, Action<Invitation, FENRERENError> callback )
		{
			if (invitationId == null)
				throw new ArgumentNullException ("invitationId");

			SocialGraphManager.Instance.AcceptInvitation( userId, invitationId, callback );
		}

		public void DeclineInvitation( string invitationId, Action<Invitation, FENRERENError> callback )
		{
			if (invitationId == null)
				throw new ArgumentNullException ("invitationId");

			SocialGraphManager.Instance.DeclineInvitation( userId, invitationId, callback );
		}

		public void RevokeInvitation( string invitationId, Action<Invitation, FENRERENError> callback )
		{
			if (invitationId == null)
				throw new ArgumentNullException ("invitationId");

			SocialGraphManager.Instance.RevokeInvitation( userId, invitationId, callback );
		}
		#endregion

		#region get invitations
		public void GetSentInvitations(Action<List<Invitation>, FENRERENError> callback)
		{
			SocialGraphManager.Instance.GetSentInvitations(userId, callback);
		}

		public void GetReceivedInvitations(Action<List<Invitation>, FENRERENError> callback)
		{
			SocialGraphManager.Instance.GetReceivedInvitations(userId, callback);
		}
		#endregion

		#region Blocking functions

		public void Block (string userId, Action<List<string>, FENRERENError> callback)
		{
			if (userId == null)
				throw new ArgumentNullException ("userId");

			SocialGraphManager.Instance.BlockPerson (this.userId, userId, callback);
		}

		public void Unblock (string userId, Action<List<string>, FENRERENError> callback)
		{
			if (userId == null)
				throw new ArgumentNullException ("userId");

			SocialGraphManager.Instance.RemovePersonFromBlocklist (this.userId, userId, callback);
		}

		public void GetAllBlocks (Action<List<string>, FENRERENError> callback)
		{
			SocialGraphManager.Instance.GetBlocklist (userId, callback);
		}

		#endregion

		#region Profile management functions

		public void GetUserProfilesById(string userId, Action<Dictionary<string, UserProfile>, FENRERENError> callback)
		{
			if (userId == null)
				throw new ArgumentNullException("userId");

			// If the lookup reports an error or returns no user, the callback gets a null
			// dictionary and the lookup's error, which can itself be null when only the user is
			// missing.
			UserManager.Instance.GetUserById(userId, delegate(UserInfo userInfo, FENRERENError error)
			{
				// If there is no error and the UserInfo object is not null
				if (error == null && userInfo != null)
				{
					GetAllProfiles(userInfo, delegate(Dictionary<string, UserProfile> profileDict, FENRERENError error2)
					{
						// Invoke the callback
						if(callback != null)
							callback(profileDict, error2);
					});
				}
				else if (callback != null)
					callback(null, error);
			});
		}
		
		/// <summary>
		/// Starts one request per profile id without waiting between them and collects the replies
		/// into one dictionary keyed by profile Id. The callback fires once, after the last reply,
		/// with every profile that loaded and any errors merged into one.
		/// </summary>
		private static void GetAllProfiles(UserInfo userInfo, Action<Dictionary<string, UserProfile>, FENRERENError> callback)
		{
			Dictionary<string, UserProfile> profiles = new Dictionary<string, UserProfile>();

			// With no profile ids the counter below would never reach a finishing count, so the
			// callback is invoked here at once with an empty dictionary and no error.
			if (userInfo.Profiles == null || userInfo.Profiles.Count == 0)
			{
				if (callback != null)
					callback(profiles, null);
				return;
			}

			int count = 0;
			FENRERENError errorResposne = null;
			for (int i = 0; i < userInfo.Profiles.Count; i++)
			{
				UserProfiles.GetProfileById(userInfo.Profiles[i], userInfo.IdentityId,
					 delegate (UserProfile profileResources, FENRERENError error)
					 {
						 // Counts every reply, whether it succeeded or failed. For example, with 3
						 // profile ids and one failure, count reaches 3 on the last reply, and the
						 // callback receives 2 profiles plus that error.
						 count++;
						 if (error == null)
						 {
							 profiles.Add(profileResources.Id, profileResources);
						 }
						 else
						 {
							 if (errorResposne == null)
							 {
								 // The first error object becomes the one that is reported;
								 // messages from later errors are appended to its Messages list,
								 // so that object is changed in place.
								 errorResposne = error;
							 }
							 else
							 {
								 for (int j = 0; j < error.Messages.Count; j++)
								 {
									 errorResposne.Messages.Add(error.Messages[j]);
								 }
							 }
						 }

						 // If all profiles have been processed, send the output with all recievd profiles.
						 if (count == userInfo.Profiles.Count && callback != null) 
							callback(profiles, errorResposne);
					});
			}
		}
		#endregion

		#pragma warning disable RECS0165

		/// <summary>
		/// Serialization writes only what the base class writes; nothing specific to this class is
		/// added here.
		/// </summary>
		protected void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#pragma warning restore RECS0165
	}
}
