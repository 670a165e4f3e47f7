/*
 * Wraps the social-graph REST routes for one user: friends, sent and received invitations, and a
 * block list. Each method builds a V1 URL from the user id and the path constants, passes it with
 * a response lambda to the shared FENRERENMain.RestClient, and returns the IEnumerator the client
 * gives back; nothing in this class runs it. When a response arrives, the lambda turns
 * ResponseData.resources into Friend, Invitation or string values and hands them, together with
 * responseData.Error, to the caller's callback. Only constants are shared, so calls carry no
 * ordering requirement between them.
 */
using UnityEngine;
using System.Collections;
using FENREREN.Core.Network;
using System;
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.SocialGraph
{
    class SocialGraphController
	{
        /// <summary>
        /// Route segments passed in order to RestClient.GetUrl after the version, so the argument
        /// order at each call site decides the route, e.g. USERS, userId, SOCIAL, INVITATION, SENT
        /// for sent invitations.
        /// </summary>
        const string USERS = "users";
        const string SOCIAL = "socialities";
        const string INVITATION = "invitations";
        /// <summary>
        /// Also used as the key read from the first response resource in BlocksCallbackHandler, so
        /// route segment and response field share this value.
        /// </summary>
        const string BLOCK = "blocks";
        const string SENT = "sent";
        const string RECEIVED = "received";

        /// <summary>
        /// Same path as GetFriendsFromFENRERENEcosystem, but sent as POST so the requestParams
        /// travel in the JSON body.
        /// </summary>
        internal IEnumerator LoadFriends(string userId, Dictionary<string, object> requestParams, Action<List<Friend>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL);
            return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, requestParams, (ResponseData responseData) =>
            {
                // Result rules shared by the four friend methods: resources present gives one
                // Friend per entry even if an error is also set; no resources and no error gives
                // an empty list; no resources with an error leaves the list null.
                List<Friend> friends = null;
                if (!responseData.IsResourcesEmpty())
                {
                        friends = new List<Friend>();
                        // Example: a response with three resource entries yields a list of three
                        // Friend objects in response order.
                        for (int index = 0; index < responseData.resources.Count; index++)
                        {
                            friends.Add(new Friend(responseData.resources[index]));
                        }
                }
                // Substitutes an empty list only on success, so a callback can treat a null list
                // as meaning the request failed without data.
                if (responseData.Error == null && friends == null)
                {
                    friends = new List<Friend>();
                }

                if (callback != null)
                {
                    callback(friends, responseData.Error);
                }
            });
        }

        /// <summary>
        /// Adds the friend's id as a final route segment under SOCIAL, but still reports a list,
        /// built from every resource entry, under the same null and empty rules as LoadFriends.
        /// </summary>
        internal IEnumerator GetFriendByIdFromFENRERENEcosystem(string userId, string friendUserId,Action<List<Friend>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, friendUserId);
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                List<Friend> friends = null;
                if (!responseData.IsResourcesEmpty())
                {
                        friends = new List<Friend>();
                        for (int index = 0; index < responseData.resources.Count; index++)
                        {
                            friends.Add(new Friend(responseData.resources[index]));
                        }
                }
                if (responseData.Error == null && friends == null)
                {
                    friends = new List<Friend>();
                }

                if (callback != null)
                {
                    callback(friends, responseData.Error);
                }
            });
        }

        /// <summary>
        /// GET on the same route LoadFriends posts to, with no query or body parameters.
        /// </summary>
        internal IEnumerator GetFriendsFromFENRERENEcosystem(string userId, Action<List<Friend>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL);
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                List<Friend> friends = null;
                if (!responseData.IsResourcesEmpty())
                {
                        friends = new List<Friend>();
                        for (int index = 0; index < responseData.resources.Count; index++)
                        {
                            friends.Add(new Friend(responseData.resources[index]));
                        }
                }
                if (responseData.Error == null && friends == null)
                {
                    friends = new List<Friend>();
                }

                if (callback != null)
                {
                    callback(friends, responseData.Error);
                }
            });
        }

        /// <summary>
        /// DELETE on the friend's route; the callback receives whatever Friend entries the delete
        /// response carries, following the same null and empty rules.
        /// </summary>
        internal IEnumerator RemoveFriendFromFENRERENEcosystem(string userId, string friendFENRERENId, Action<List<Friend>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, friendFENRERENId);
            return FENRERENMain.RestClient.deleteMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                List<Friend> friends = null;
                if (!responseData.IsResourcesEmpty())
                {
                        friends = new List<Friend>();
                        for (int index = 0; index < responseData.resources.Count; index++)
                        {
                            friends.Add(new Friend(responseData.resources[index]));
                        }
                }
                if (responseData.Error == null && friends == null)
                {
                    friends = new List<Friend>();
                }

                if (callback != null)
                {
                    callback(friends, responseData.Error);
                }
            });
        }

        /// <summary>
        /// POST to invitations/sent with requestParams as the JSON body.
        /// </summary>
        internal IEnumerator SendInvitation(string userId, Dictionary<string, object> requestParams, Action<Invitation, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, INVITATION, SENT);
            return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, requestParams, (ResponseData responseData) =>
            {
                // Only the first resource entry is read. Unlike the friend methods there is no
                // empty-value fallback, so the invitation stays null whenever resources are empty,
                // with or without an error.
                Invitation invitation = null;
                if (!responseData.IsResourcesEmpty())
                {
                        invitation = new Invitation(responseData.resources[0]);
                }

                if (callback != null)
                {
                    callback(invitation, responseData.Error);
                }
            });
        }

        /// <summary>
        /// PUT to the received-invitation route for invitationId, with requestParams as the JSON
        /// body; the callback gets the first returned resource as an Invitation, or null.
        /// </summary>
        internal IEnumerator AcceptInvitation(string userId, string invitationId, Dictionary<string, object> requestParams, Action<Invitation, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, INVITATION, RECEIVED, invitationId);
            return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, requestParams, (ResponseData responseData) =>
            {
                Invitation invitation = null;
                if (!responseData.IsResourcesEmpty())
                {
                        invitation = new Invitation(responseData.resources[0]);
                }

                if (callback != null)
                {
                    callback(invitation, responseData.Error);
                }
            });
        }

        /// <summary>
        /// DELETE on the received-invitation route for invitationId, with no body; same
        /// single-invitation result handling as AcceptInvitation.
        /// </summary>
        internal IEnumerator DeclineOrRevokeInvitation(string userId, string invitationId, Action<Invitation, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, INVITATION, RECEIVED, invitationId);
            return FENRERENMain.RestClient.deleteMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                Invitation invitation = null;
                if (!responseData.IsResourcesEmpty())
                {
                        invitation = new Invitation(responseData.resources[0]);
                }

                if (callback != null)
                {
                    callback(invitation, responseData.Error);
                }
            });
        }

        /// <summary>
        /// GET on invitations/sent, producing one Invitation per resource entry.
        /// </summary>
        internal IEnumerator GetSentInvitations(string userId, Action<List<Invitation>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, INVITATION, SENT);
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                // The list is created before the check, so the callback never receives null here,
                // even when Error is set; failure must be detected from the error argument.
                List<Invitation> invitations = new List<Invitation>();
                if (!responseData.IsResourcesEmpty())
                {
                    for (int index = 0; index < responseData.resources.Count; index++)
                    {
                        invitations.Add(new Invitation(responseData.resources[index]));
                    }
                }

                if (callback != null)
                {
                    callback(invitations, responseData.Error);
                }
            });
        }

        /// <summary>
        /// GET on invitations/received, with the same always-non-null list behaviour as
        /// GetSentInvitations.
        /// </summary>
        internal IEnumerator GetReceivedInvitations(string userId, Action<List<Invitation>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, INVITATION, RECEIVED);
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                List<Invitation> invitations = new List<Invitation>();
                if (!responseData.IsResourcesEmpty())
                {
                    for (int index = 0; index < responseData.resources.Count; index++)
                    {
                        invitations.Add(new Invitation(responseData.resources[index]));
                    }
                }

                if (callback != null)
                {
                    callback(invitations, responseData.Error);
                }
            });
        }

        /// <summary>
        /// POST to the blocks route with requestParams as the JSON body; this and the other two
        /// block methods share BlocksCallbackHandler for the response.
        /// </summary>
        internal IEnumerator BlockPerson(string userId, Dictionary<string, object> requestParams, Action<List<string>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, BLOCK);
            return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, requestParams, (ResponseData responseData) =>
            {
                BlocksCallbackHandler(responseData, callback);
            });
        }

        /// <summary>
        /// DELETE on the blocks route with friendProfileId appended as the last segment.
        /// </summary>
        internal IEnumerator RemovePersonFromBlocklist(string userId, string friendProfileId, Action<List<string>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, BLOCK, friendProfileId);
            return FENRERENMain.RestClient.deleteMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                BlocksCallbackHandler(responseData, callback);
            });
        }

        /// <summary>
        /// GET on the blocks route; the callback receives the ids listed under the blocks field of
        /// the first resource entry.
        /// </summary>
        internal IEnumerator GetBlocklist(string userId, Action<List<string>, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, USERS, userId, SOCIAL, BLOCK);
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (ResponseData responseData) =>
            {
                BlocksCallbackHandler(responseData, callback);
            });
        }

        /// <summary>
        /// Turns a block-route response into a list of strings. Only resources[0] is read, and its
        /// BLOCK field is expected to hold a List&lt;object&gt; of strings.
        /// </summary>
        void BlocksCallbackHandler(ResponseData responseData, Action<List<string>, FENRERENError> callback)
        {
            List<string> blocks = null;
            if (!responseData.IsResourcesEmpty())
            {
                // Example: a first resource whose blocks field holds two strings yields a
                // two-element List<string> in the same order. If that field is not a List<object>,
                // the as cast gives null and the ConvertAll call throws; a non-string element
                // makes the (string) cast throw.
                blocks = (responseData.resources[0][BLOCK] as List<object>).ConvertAll(x => (string)x);
            }

            // Same success-without-data rule as the friend methods: an empty list on success, a
            // null list when an error came without resources.
            if (responseData.Error == null && blocks == null)
            {
                blocks = new List<string>();
            }

            if (callback != null)
            {
                callback(blocks, responseData.Error);
            }
        }
    }
}
