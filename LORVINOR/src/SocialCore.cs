/*
 * Keeps cached copies of the current profile's friends, received and sent invitations and blocks,
 * and tells listeners when each cache is refreshed. Each refresh or change method clears a done
 * flag, subscribes a process method to a handler event and starts the request. The process method
 * then unsubscribes, updates the cache, sets the flag and raises its own event.
 * RefreshAllSocialLists starts all four refreshes, and Update raises OnRefreshAllListsDone on the
 * first frame where all four flags are set. Invitation actions and block changes chain further
 * refreshes, such as reloading friends after an accept, block or unblock.
 */
using FENREREN.SocialGraph;
using LORVINOR.Base;
using System;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(SocialBlockHandler))]
[RequireComponent(typeof(SocialInvitationHandler))]
[RequireComponent(typeof(SocialDataHandler))]
[RequireComponent(typeof(ModuleStatus))]

[Prefab("SocialCore")]
public sealed class SocialCore : Singleton<SocialCore>, IModule
{
    private ModuleStatus moduleStatus;
    private SocialDataHandler socialDataHandler;
    private SocialInvitationHandler socialInvitationHandler;
    private SocialBlockHandler socialBlockHandler;

    /// <summary>
    /// Replaced as a whole by each friends result.
    /// </summary>
    public List<Friend> cachedFriendList { get; private set; }

    /// <summary>
    /// Keyed by invitation id. A refresh adds or overwrites entries but keeps ids missing from the
    /// new list, which leave only through accept or decline.
    /// </summary>
    public Dictionary<string, Invitation> cachedReceivedInvitationDict { get; private set; }

    /// <summary>
    /// Keyed by invitation id with the same merge rule; entries leave only through revoke.
    /// </summary>
    public Dictionary<string, Invitation> cachedSentInvitationDict { get; private set; }

    public List<string> cachedBlockList { get; private set; }

    public event Action OnRefreshAllListsDone;

    public event Action OnRefreshFriendsListDone;

    public event Action OnRefreshReceivedInvitaionsListDone;

    public event Action OnRefreshSentInvitaionsListDone;

    public event Action OnRefreshBlocksListDone;

    public event Action<List<String>, List<String>> OnGetContactsFromAddressBook;

    /// <summary>
    /// Set by RefreshAllSocialLists and cleared by Update once the combined event fires, so that
    /// event fires once per call.
    /// </summary>
    private bool isRefreshAllLists = false;

    /// <summary>
    /// One flag per list, cleared when its request starts and set when its result is processed;
    /// Update needs all four set.
    /// </summary>
    private bool isRefreshAllFriendsDone = false;
    private bool isRefreshAllReceivedInvitationsDone = false;
    private bool isRefreshAllSentInvitationsDone = false;
    private bool isRefreshAllBlocksDone = false;

    void Awake()
    {
        moduleStatus = GetComponent<ModuleStatus>();
        socialDataHandler = GetComponent<SocialDataHandler>();
        socialInvitationHandler = GetComponent<SocialInvitationHandler>();
        socialBlockHandler = GetComponent<SocialBlockHandler>();

        cachedFriendList = new List<Friend>();
        cachedReceivedInvitationDict = new Dictionary<string, Invitation>();
        cachedSentInvitationDict = new Dictionary<string, Invitation>();
        cachedBlockList = new List<string>();
    }

    void OnDestroy()
    {
        SetStop();
    }

    /// <summary>
    /// No data is loaded here; the caches stay empty until a refresh method is called.
    /// </summary>
    public void StartModule()
    {
        SetReady();
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }

    void Update()
    {
        // Polled each frame because the four results arrive in any order. For example, if blocks
        // return first, nothing fires until the other three flags are set too.
        if (isRefreshAllLists == true && isRefreshAllFriendsDone == true && isRefreshAllReceivedInvitationsDone == true && isRefreshAllSentInvitationsDone == true && isRefreshAllBlocksDone == true)
        {
            isRefreshAllLists = false;

            if (OnRefreshAllListsDone != null)
            {
                OnRefreshAllListsDone();
            }
        }
    }

    public void RefreshAllSocialLists()
    {
        // If the block handler's module is inactive, GetAllBlocks sends nothing,
        // isRefreshAllBlocksDone stays false and OnRefreshAllListsDone does not fire.
        isRefreshAllLists = true;
        RefreshFriendsList();
        RefreshReceivedInvitationList();
        RefreshSentInvitationList();
        RefreshBlockList();
    }

    // Refresh Friends List
    public void RefreshFriendsList()
    {
        isRefreshAllFriendsDone = false;
        // Each call adds one subscription, and ProcessAllFriendsList removes one for each list it
        // receives.
        socialDataHandler.OnAllFriendsListChanged += ProcessAllFriendsList;
        socialDataHandler.GetAllFriends();
    }

    private void ProcessAllFriendsList(List<Friend> friendList)
    {
        socialDataHandler.OnAllFriendsListChanged -= ProcessAllFriendsList;
        cachedFriendList = friendList;
        isRefreshAllFriendsDone = true;

        if (OnRefreshFriendsListDone != null)
        {
            OnRefreshFriendsListDone();
        }
    }

    public void AddAddressBookFriends(List<String> phoneNumbers, List<String> emails)
    {
        // The result arrives through the same friends-list event, so the cache is replaced with
        // whatever list that event carries.
        isRefreshAllFriendsDone = false;
        socialDataHandler.OnAllFriendsListChanged += ProcessAllFriendsList;
        socialDataHandler.AddAddressBookFriends(phoneNumbers, emails);
    }

    public void AddFacebookFriends(List<string> friendFBIds)
    {
        isRefreshAllFriendsDone = false;
        socialDataHandler.OnAllFriendsListChanged += ProcessAllFriendsList;
        socialDataHandler.AddFacebookFriends(friendFBIds);
    }

    public void RemoveFriend(string removeUserId)
    {
        isRefreshAllFriendsDone = false;
        socialDataHandler.OnAllFriendsListChanged += ProcessAllFriendsList;
        socialDataHandler.RemoveFriend(removeUserId);
    }

    public void GetContactFromDeviceAddressBook()
    {
        // Results are forwarded to the handlers attached to OnGetContactsFromAddressBook when
        // they arrive.
        socialDataHandler.OnGetContactsFromAddressBook -= ForwardContactsFromAddressBook;
        // Removing first keeps exactly one forwarding subscription however often this is called,
        // so each result is forwarded once.
        socialDataHandler.OnGetContactsFromAddressBook += ForwardContactsFromAddressBook;
        socialDataHandler.GetContactFromDeviceAddressBook();
    }

    private void ForwardContactsFromAddressBook(List<String> phoneNumbers, List<String> emails)
    {
        if (OnGetContactsFromAddressBook != null)
        {
            OnGetContactsFromAddressBook(phoneNumbers, emails);
        }
    }

    // Refresh Received Invitation List
    public void RefreshReceivedInvitationList()
    {
        isRefreshAllReceivedInvitationsDone = false;
        socialInvitationHandler.OnGetAllReceivedInvitations += ProcessAllReceivedInvitationList;
        socialInvitationHandler.GetAllReceivedInvitations();
    }

    private void ProcessAllReceivedInvitationList(List<Invitation> invitationList)
    {
        socialInvitationHandler.OnGetAllReceivedInvitations -= ProcessAllReceivedInvitationList;

        // Merged into the dictionary rather than replacing it. For example, cached ids A and B
        // plus a result of B and C leave A, B and C cached.
        foreach (Invitation invitation in invitationList)
        {
            cachedReceivedInvitationDict[invitation.Id] = invitation;
        }

        isRefreshAllReceivedInvitationsDone = true;

        if (OnRefreshReceivedInvitaionsListDone != null)
        {
            OnRefreshReceivedInvitaionsListDone();
        }
    }

    // Refresh Sent Invitation List
    public void RefreshSentInvitationList()
    {
        isRefreshAllSentInvitationsDone = false;
        socialInvitationHandler.OnGetAllSentInvitations += ProcessAllSentInvitationList;
        socialInvitationHandler.GetAllSentInvitations();
    }

    private void ProcessAllSentInvitationList(List<Invitation> invitationList)
    {
        socialInvitationHandler.OnGetAllSentInvitations -= ProcessAllSentInvitationList;

        foreach (Invitation invitation in invitationList)
        {
            cachedSentInvitationDict[invitation.Id] = invitation;
        }

        isRefreshAllSentInvitationsDone = true;

        if (OnRefreshSentInvitaionsListDone != null)
        {
            OnRefreshSentInvitaionsListDone();
        }
    }

    // Send, Accept, Decline, or Revoke an Invitation
    public void SendInvitation(string toUserID)
    {
        // Removing before adding keeps one OnInvitationChanged subscription, so repeated actions
        // don't handle the same result twice.
        socialInvitationHandler.OnInvitationAction -= OnInvitationChanged;
        socialInvitationHandler.OnInvitationAction += OnInvitationChanged;
        socialInvitationHandler.SendInvitation(toUserID);
    }

    public void AcceptInvitation(string invitationId)
    {
        socialInvitationHandler.OnInvitationAction -= OnInvitationChanged;
        socialInvitationHandler.OnInvitationAction += OnInvitationChanged;
        socialInvitationHandler.AcceptInvitation(invitationId);
    }

    public void DeclineInvitation(string invitationId)
    {
        socialInvitationHandler.OnInvitationAction -= OnInvitationChanged;
        socialInvitationHandler.OnInvitationAction += OnInvitationChanged;
        socialInvitationHandler.DeclineInvitation(invitationId);
    }

    public void RevokeInvitation(string invitationId)
    {
        socialInvitationHandler.OnInvitationAction -= OnInvitationChanged;
        socialInvitationHandler.OnInvitationAction += OnInvitationChanged;
        socialInvitationHandler.RevokeInvitation(invitationId);
    }

    /// <summary>
    /// Updates the caches locally where the change is known. It refetches the friends list after an
    /// accept and the sent list after a send.
    /// </summary>
    private void OnInvitationChanged(Invitation invitation, InvitationAction invitationAction)
    {
        switch (invitationAction)
        {
            case InvitationAction.ACCEPT:
                RemoveInvitationFromCachedReceivedDict(invitation);
                RefreshFriendsList();
                break;
            case InvitationAction.DECLINE:
                RemoveInvitationFromCachedReceivedDict(invitation);
                break;
            case InvitationAction.REVOKE:
                RemoveInvitationFromCachedSentDict(invitation);
                break;
            case InvitationAction.SEND:
                RefreshSentInvitationList();
                break;
            default:
                break;
        }
    }

    private void RemoveInvitationFromCachedSentDict(Invitation invitation)
    {
        // Listeners are notified only when an entry was actually removed.
        if (cachedSentInvitationDict.ContainsKey(invitation.Id))
        {
            cachedSentInvitationDict.Remove(invitation.Id);

            if (OnRefreshSentInvitaionsListDone != null)
            {
                OnRefreshSentInvitaionsListDone();
            }
        }
    }

    private void RemoveInvitationFromCachedReceivedDict(Invitation invitation)
    {
        if (cachedReceivedInvitationDict.ContainsKey(invitation.Id))
        {
            cachedReceivedInvitationDict.Remove(invitation.Id);

            if (OnRefreshReceivedInvitaionsListDone != null)
            {
                OnRefreshReceivedInvitaionsListDone();
            }
        }
    }

    // Refresh Block List
    public void RefreshBlockList()
    {
        isRefreshAllBlocksDone = false;
        socialBlockHandler.OnBlockListChanged += ProcessAllBlockList;
        socialBlockHandler.GetAllBlocks();
    }

    /// <summary>
    /// Shared by the fetch, block and unblock paths; the update type decides whether friends are
    /// reloaded too.
    /// </summary>
    private void ProcessAllBlockList(List<string> blockList, BlockListUpdateType updateType)
    {
        socialBlockHandler.OnBlockListChanged -= ProcessAllBlockList;

        cachedBlockList = blockList;

        isRefreshAllBlocksDone = true;

        if (OnRefreshBlocksListDone != null)
        {
            OnRefreshBlocksListDone();
        }

        // Block and unblock results arrive as REFRESH and chain a friends refetch, which also
        // clears isRefreshAllFriendsDone until that refetch returns.
        if (updateType == BlockListUpdateType.REFRESH)
        {
            RefreshFriendsList();
        }
    }

    public void BlockUser(string userId)
    {
        // Uses the same ProcessAllBlockList subscription pattern as RefreshBlockList; the returned
        // list replaces cachedBlockList.
        isRefreshAllBlocksDone = false;
        socialBlockHandler.OnBlockListChanged += ProcessAllBlockList;
        socialBlockHandler.BlockUser(userId);
    }

    public void UnblockUser(string userId)
    {
        isRefreshAllBlocksDone = false;
        socialBlockHandler.OnBlockListChanged += ProcessAllBlockList;
        socialBlockHandler.Unblock(userId);
    }
}
