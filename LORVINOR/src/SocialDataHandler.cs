/*
 * Forwards friend-list operations to the social API of UserCore.Instance.mUser's current profile,
 * so a user must already be loaded. Every method except GetContactFromDeviceAddressBook first
 * returns unless the module is active. Results arrive asynchronously. On an error the callback
 * only logs it and returns, so listeners hear about successes only. Each friend-changing call
 * passes the list that its callback returns to OnAllFriendsListChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.SocialGraph;
using FENREREN.Core.Users;

public class SocialDataHandler : MonoBehaviour
{
	/// <summary>
	/// Raised by four methods with the friend list the API returned.
	/// </summary>
	public event Action<List<Friend>> OnAllFriendsListChanged;
	public event Action<List<string>, List<string>> OnGetContactsFromAddressBook;

	public void GetAllFriends()
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.GetAllFriends((List<Friend> friendList, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnAllFriendsListChanged != null)
				OnAllFriendsListChanged(friendList);
		});
	}

	public void AddAddressBookFriends(List<string> phoneNumbers, List<string> emails)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		// Each number becomes a Phone with an empty first argument, while emails are passed
		// through unchanged; for example ["555", "777"] yields two Phone objects. A null
		// phoneNumbers list throws in the foreach.
		List<Phone> contact = new List<Phone>();

		foreach (string phone in phoneNumbers)
		{
			contact.Add(new Phone(string.Empty, phone));
		}

		UserCore.Instance.mUser.Profiles.Current.Social.AddAddresbookFriends(contact, emails, (List<Friend> friends, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnAllFriendsListChanged != null)
				OnAllFriendsListChanged(friends);
		});
	}

	public void AddFacebookFriends(List<string> friendFBIds)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.AddFacebookFriends(friendFBIds, (List<Friend> friends, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnAllFriendsListChanged != null)
				OnAllFriendsListChanged(friends);
		});
	}

	public void RemoveFriend(string removeUserId)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.RemoveFriend(removeUserId, (List<Friend> friends, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnAllFriendsListChanged != null)
				OnAllFriendsListChanged(friends);
		});
	}

	/// <summary>
	/// Has no module-active check, unlike the other methods, and on success hands the device's
	/// phone numbers and emails to OnGetContactsFromAddressBook.
	/// </summary>
	public void GetContactFromDeviceAddressBook()
	{
		UserCore.Instance.mUser.Profiles.Current.Social.GetContactsFromAddressbook((List<string> phoneNumbers, List<string> emails, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnGetContactsFromAddressBook != null)
				OnGetContactsFromAddressBook(phoneNumbers, emails);
		});
	}
}
