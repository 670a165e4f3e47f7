/*
 * Shows either mail or friends in one scroll panel; SetUpCell picks the mode by which list is
 * non-empty, checking mail first. Each setup method clears the other mode's list before calling
 * Show. Mail setup collects the distinct senderIds and requests those users from BaaSManager, and
 * the cells are shown only after HandleBaaSOnGetUsers has filled baasFriendDict. With no
 * senderIds, the mail is shown at once.
 */
using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;

public class MailScrollPanelScript : ScrollPanel {

    public GameObject emptyLabel;
    List<object> mailbox = new List<object>();
    List<Dictionary<string, object>> baasFriendData = new List<Dictionary<string, object>>();
    Dictionary<string, string> baasFriendDict = new Dictionary<string, string>();
    List<object> friends = new List<object>();
    Dictionary<string, string> energySentDictionary = new Dictionary<string, string>();

    public void SetUpFriendsScrollPanel(List<object> _friends, Dictionary<string, string> _energySentDictionary)
    {
        ClearData();
        mailbox.Clear();
        energySentDictionary = _energySentDictionary;
        // Both lists are assigned by reference, so the Clear calls in mail setup also empty the
        // caller's friends list and energy dictionary.
        friends = _friends;

        if(friends.Count > 0)
        {
            emptyLabel.SetActive(false);
            Show(friends.Count);
        }
        else
        {
            emptyLabel.SetActive(true);
            LoadingSpinner.Instance.DisableLoadingSpinner();
        }
    }

    public void SetUpMailScrollPanel(List<object> _mailbox) 
    {
        LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
        ClearData();
        friends.Clear();
        energySentDictionary.Clear();
        // Shares the caller's list; MailboxController.Refresh clears that same list object.
        mailbox = _mailbox;

        if(mailbox.Count > 0)
        {
            List<string> friendIds = new List<string> ();
            foreach(Dictionary<string, object> data in mailbox)
            {
                if(data.ContainsKey("senderId"))
                {
                    string tempFBId = (string)data["senderId"];
                    // Each sender is requested once, even if it sent several mails.
                    if(!friendIds.Contains(tempFBId))
                    {
                        friendIds.Add(tempFBId);
                    }
                }
            }

            if(friendIds.Count > 0)
            {
                BaaSManager.Instance.OnGetUsers += HandleBaaSOnGetUsers;
                BaaSManager.Instance.GetUsersById(friendIds.ToArray());
            }
            else
            {
                emptyLabel.SetActive(false);	
                Show(mailbox.Count);
            }
        }
        else
        {
            emptyLabel.SetActive(true);
        }
    }

    /// <summary>
    /// Builds a map from each user's fenrerenId to their fbId, then shows the mail list.
    /// </summary>
    void HandleBaaSOnGetUsers (Dictionary<string, object> data)
    {
        // One-shot handler: it unsubscribes before processing the reply.
        BaaSManager.Instance.OnGetUsers -= HandleBaaSOnGetUsers;
        if(data != null && data.Count > 0)
        {
            Dictionary<string, object> userData;
            foreach(KeyValuePair<string, object> pair in data)
            {
                userData = pair.Value as Dictionary<string, object>;
                string fenrerenId = string.Empty;
                if(userData != null && userData.ContainsKey("fbId"))
                {
                    // The value read from fbId is stored under the fenrerenId key; cells look it up by
                    // mail.senderId.
                    fenrerenId = (string)userData["fbId"];
                }

                // baasFriendDict is never cleared, so an id keeps the value from its first reply
                // across later loads.
                if(baasFriendDict != null && !baasFriendDict.ContainsKey((string)userData["fenrerenId"]))
                    baasFriendDict.Add((string)userData["fenrerenId"], fenrerenId);
            }
        }

        // Also runs for a null or empty reply; the cells then receive an empty string for each
        // sender.
        LoadingSpinner.Instance.DisableLoadingSpinner();
        emptyLabel.SetActive(false);
        ClearData();
        friends.Clear();
        energySentDictionary.Clear();
        Show(mailbox.Count);
    }

    public override void SetUpCell(int currentIndex, GameObject _aCell)
    {
        if(mailbox.Count > 0)
        {
            // Each cell carries both item scripts, and the one for the other mode is disabled.
            _aCell.GetComponent<FriendItemScript>().enabled = false;
            Dictionary<string, object> data = mailbox[currentIndex] as Dictionary<string, object>;
            Mail mail = new Mail(data);

            MailItemScript mailItemScript = _aCell.GetComponent<MailItemScript>();
            string fenrerenId = baasFriendDict.ContainsKey(mail.senderId) ? baasFriendDict[mail.senderId] : string.Empty;
            mailItemScript.SetMail(mail, fenrerenId);
        }
        else if(friends.Count > 0)
        {
            _aCell.GetComponent<MailItemScript>().enabled = false;
            Dictionary<string, object> data = friends[currentIndex] as Dictionary<string, object>;
            FriendItemScript friendItemScript = _aCell.GetComponent<FriendItemScript>();
            friendItemScript.SetFriend(data);

            // The energy button state is set only for friends that have an entry in
            // energySentDictionary.
            if(energySentDictionary.ContainsKey(friendItemScript.friendId))
            {
                string energySent = energySentDictionary[friendItemScript.friendId];
                friendItemScript.CheckEnergyButton(energySent);
            }
        }
    }

    /// <summary>
    /// Re-applies the scroll view settings after every clear.
    /// </summary>
    public override void ClearData() {
        base.ClearData ();
        SetUpScrollViewSetting();
    }

    void RefreshData() {
        this.ClearData ();
    }

    public override void SetUpScrollViewSetting() {
        base.SetUpScrollViewSetting();	
    }

    void OnDestroy() {
        emptyLabel = null;
    }
}
