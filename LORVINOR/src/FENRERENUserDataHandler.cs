/*
 * Wraps the FENREREN user API in a Unity component. Each public request method returns silently
 * unless ModuleHelpers reports this GameObject's module as active, then checks its input and
 * starts an asynchronous call. The callback logs any error and raises a matching Done event
 * carrying that error, which is null when the call succeeded. CreateAnonymousUser, CreateUser and
 * GetUserById store the returned user in UserCore.Instance.mUser, and the profile, login-info and
 * contact methods read it from there, so one of those must have succeeded first. SaveUserId caches
 * the current user's id in PlayerPrefs, and HasCachedUserId and LoadCachedUserId read it back.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Users;

public class FENRERENUserDataHandler : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key that SaveUserId writes and HasCachedUserId and LoadCachedUserId read.
	/// </summary>
	private const string FENREREN_USER_ID = "FENRERENUserId";

	/// <summary>
	/// Every Done event receives the call's error, or null on success, so subscribers must judge
	/// the outcome from that argument alone.
	/// </summary>
	public event System.Action<FENRERENError> OnCreateAnonymousUserDone;
	public event System.Action<FENRERENError> OnRefreshProfileDone;
	public event System.Action<FENRERENError> OnUpdateProfileDone;
	public event System.Action<FENRERENError> OnCreateUserDone;
	public event System.Action<FENRERENError> OnRetrieveUserDone;
	public event System.Action<FENRERENError> OnAddLoginInfoDone;
	public event System.Action<FENRERENError> OnUpdateContactInfoDone;

	public void CreateAnonymousUser(Dictionary<string, object> extraInfo)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		// On success the new user replaces whatever UserCore held, and on failure the old user
		// stays; the event fires in both cases.
		User.CreateAnonymous(extraInfo, (user, error) => {
			if (error != null)
				DLog.LogError("Create Anonymous User failed, error: " + error);
			else
				UserCore.Instance.mUser = user;

			if (OnCreateAnonymousUserDone != null)
				OnCreateAnonymousUserDone(error);
		});
	}

	public void RefreshProfile(bool includeCustom)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		// Returns without raising OnRefreshProfileDone, so a waiting subscriber gets no callback
		// for this request.
		if (UserCore.Instance.mUser == null)
		{
			DLog.LogError("fenreren user is null");
			return;
		}

		UserCore.Instance.mUser.Profiles.Current.Refresh(includeCustom, (profileResources, error) => {
			if (error != null)
			{
				DLog.LogError("Refresh Profile failed, error: " + error);
			}

			if (OnRefreshProfileDone != null)
				OnRefreshProfileDone(error);
		});
	}

	public void UpdateProfile(Dictionary<string, object> custom)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		// Returns without raising OnUpdateProfileDone, so a handler such as
		// UserCore.ProfileUpdated does not run for this request.
		if (UserCore.Instance.mUser == null)
		{
			DLog.LogError("fenreren user is null");
			return;
		}

		// With a null dictionary the custom data is left unchanged, and Save writes the profile as
		// currently held.
		if (custom != null) {
			UserCore.Instance.mUser.Profiles.Current.SetAllCustom(custom);
		}
			

		UserCore.Instance.mUser.Profiles.Current.Save((profileResources, error) => {
			if (error != null)
			{
				DLog.LogError("Update Profile failed, error: " + error);
			}

			if (OnUpdateProfileDone != null)
				OnUpdateProfileDone(error);
		});
	}

	public void CreateUser(UserLoginInfo loginInfo, Dictionary<string, object> extraInfo)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		if (loginInfo == null)
		{
			DLog.LogError("Login Info is null");
			return;
		}

		User.Create(loginInfo, extraInfo, (user, error) => {
			if (error != null)
				DLog.LogError("Create User failed, error: " + error);
			else
				UserCore.Instance.mUser = user;

			if (OnCreateUserDone != null)
				OnCreateUserDone(error);
		});
	}

	public void AddLoginInfo(UserLoginInfo loginInfo)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		if (loginInfo == null)
		{
			DLog.LogError("Login Info is null");
			return;
		}

		// Unlike the profile methods, a missing user is reported through the event with a new
		// FENRERENError, so a listener hears back once loginInfo is non-null.
		if (UserCore.Instance.mUser == null)
		{
			DLog.LogError("fenreren user is null");
			if (OnAddLoginInfoDone != null)
				OnAddLoginInfoDone(new FENRERENError("fenreren user is null"));
			return;
		}

		UserCore.Instance.mUser.AddLoginInfo(loginInfo, (error) => {
			if (error != null)
				DLog.LogError("Convert User failed, error: " + error);

			if (OnAddLoginInfoDone != null)
				OnAddLoginInfoDone(error);
		});
	}

	public void UpdateContactInfo(Contact contactInfo)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		if (contactInfo == null)
		{
			DLog.LogError("Contact Info is null");
			return;
		}

		// As in AddLoginInfo, a missing user is reported through OnUpdateContactInfoDone rather
		// than only logged.
		if (UserCore.Instance.mUser == null)
		{
			DLog.LogError("fenreren user is null");
			if (OnUpdateContactInfoDone != null)
				OnUpdateContactInfoDone(new FENRERENError("fenreren user is null"));
			return;
		}

		UserCore.Instance.mUser.UpdateUserInformation(contactInfo, (contact, error) => {
			if (error != null)
				DLog.LogError("Update User contact failed, error: " + error);

			if (OnUpdateContactInfoDone != null)
				OnUpdateContactInfoDone(error);
		});
	}

	public void GetUserById(string userId)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		// Null and empty ids are both rejected, and no event is raised.
		if (string.IsNullOrEmpty(userId))
		{
			DLog.LogError("userId is null");
			return;
		}

		// On success the fetched user becomes the shared current user, exactly as the create
		// methods do.
		User.GetUserById(userId, (user, error) => {
			if (error != null)
				DLog.LogError("Get User by Id failed, error: " + error);
			else
				UserCore.Instance.mUser = user;

			if (OnRetrieveUserDone != null)
				OnRetrieveUserDone(error);
		});
	}

	public bool HasCachedUserId() {
		bool ret = false;
		ret = PlayerPrefs.HasKey(FENREREN_USER_ID);
		return ret;
	}

	/// <summary>
	/// Returns null when nothing is cached; otherwise returns the stored string and logs it.
	/// </summary>
	public string LoadCachedUserId() {
		string ret = null;
		if (PlayerPrefs.HasKey(FENREREN_USER_ID)) {
			ret = PlayerPrefs.GetString(FENREREN_USER_ID);
			DLog.Log("Loaded FENREREN user id: " + ret, DLogColor.LIGHTBLUE);
		}
		return ret;
	}

	/// <summary>
	/// Dereferences mUser directly, so it throws a NullReferenceException unless a create or
	/// retrieve call has already succeeded.
	/// </summary>
	public void SaveUserId() {
		PlayerPrefs.SetString(FENREREN_USER_ID, UserCore.Instance.mUser.UserId);
	}
}
