/*
 * Forwards invitation requests to the social API of UserCore.Instance.mUser's current profile, so
 * a user must already be loaded. Each method returns unless the module is active. The two fetch
 * methods report through separate list events. The four action methods share OnInvitationAction
 * and tag the invitation returned by the API with SEND, ACCEPT, DECLINE or REVOKE, so one listener
 * can tell the actions apart. On an error the callbacks only log it and raise no event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.SocialGraph;
using FENREREN.Core.Users;

public class SocialInvitationHandler : MonoBehaviour
{
	// delegate
	public event Action<List<Invitation>> OnGetAllReceivedInvitations;
	public event Action<List<Invitation>> OnGetAllSentInvitations;
	/// <summary>
	/// Listeners should branch on the InvitationAction argument, because every action method raises
	/// this same event.
	/// </summary>
	public event Action<Invitation, InvitationAction> OnInvitationAction;

	public void GetAllReceivedInvitations()
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.GetReceivedInvitations((List<Invitation> invites, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnGetAllReceivedInvitations != null)
				OnGetAllReceivedInvitations(invites);
		});
	}

	public void GetAllSentInvitations()
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.GetSentInvitations((List<Invitation> invites, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnGetAllSentInvitations != null)
				OnGetAllSentInvitations(invites);
		});
	}

	/// <summary>
	/// Takes the recipient's user id, while accept, decline and revoke take an invitation id.
	/// </summary>
	public void SendInvitation(string toUserID)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.SendInvitation(toUserID, (Invitation invite, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnInvitationAction != null)
				OnInvitationAction(invite, InvitationAction.SEND);
		});
	}

	public void AcceptInvitation(string invitationId)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.AcceptInvitation(invitationId, (Invitation invite, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnInvitationAction != null)
				OnInvitationAction(invite, InvitationAction.ACCEPT);
		});
	}

	public void DeclineInvitation(string invitationId)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.DeclineInvitation(invitationId, (Invitation invite, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnInvitationAction != null)
				OnInvitationAction(invite, InvitationAction.DECLINE);
		});
	}

	/// <summary>
	/// Reports the revoked invitation with InvitationAction.REVOKE on success.
	/// </summary>
	public void RevokeInvitation(string invitationId)
	{
		if (!ModuleHelpers.IsThisModuleActive(gameObject))
			return;

		UserCore.Instance.mUser.Profiles.Current.Social.RevokeInvitation(invitationId, (Invitation invite, FENRERENError error) => {
			if (error != null)
			{
				DLog.LogError(error);
				return;
			}

			if (OnInvitationAction != null)
				OnInvitationAction(invite, InvitationAction.REVOKE);
		});
	}
}
