/*
 * Fetches the current user's mail from BaaSManager and, when asked, passes it to the mail scroll
 * panel. Refresh clears the panel and the list, subscribes HandleGetMail and sends the request.
 * The handler unsubscribes, copies every reply value into mailbox, and then either builds the list
 * or just hides the spinner.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Core;
using LORVINOR.Base;

public class MailboxController : MonoBehaviour {

    public UISprite inboxButtonBGImage;
    public UISprite friendsButtonBGImage;
    public GameObject mailboxPanel;
    public GameObject mailboxPrefab;
    public MailScrollPanelScript mMailScrollPanelScript;
    bool shouldShowList;

    List<object> mailbox = new List<object>();

    public void Refresh(bool _shouldShowList)
    {
        mMailScrollPanelScript.ClearData();
        shouldShowList = _shouldShowList;
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
        mailbox.Clear();
        BaaSManager.Instance.OnGetMail += HandleGetMail;
        BaaSManager.Instance.GetMailById(UserCore.Instance.mUser.UserId);
    }


    void HandleGetMail (Dictionary<string, object> data)
    {
        BaaSManager.Instance.OnGetMail -= HandleGetMail;
        if(data != null) 
        {
            DLog.Log("Get Mail Done " + data.Count, DLogColor.CYAN);  

            foreach(KeyValuePair<string, object> pair in data)
            {
                // Only the values are kept; the reply's keys are discarded.
                mailbox.Add(pair.Value);
            }

            if(shouldShowList)
            {
                UpdateUI();
            }
            else
            {
                LoadingSpinner.Instance.DisableLoadingSpinner();
            }
        }
        else
        {
            DLog.Log("Get Mail error", DLogColor.MAGENTA);  
            LoadingSpinner.Instance.DisableLoadingSpinner();
        }
    }
    /// <summary>
    /// Makes the same show-or-hide choice as HandleGetMail, without fetching anything.
    /// </summary>
    void HandleOnUpdateProfileDone (FENRERENError obj)
    {
        if(shouldShowList)
        {
            UpdateUI();
        }
        else
        {
            LoadingSpinner.Instance.DisableLoadingSpinner();
        }
    }

    void UpdateUI() 
    {
        mMailScrollPanelScript.SetUpMailScrollPanel(mailbox);
        LoadingSpinner.Instance.DisableLoadingSpinner();
    }

    void OnDestroy()
    {
        inboxButtonBGImage = null;
        friendsButtonBGImage = null;
        mailboxPanel = null;
        mailboxPrefab = null;
        mMailScrollPanelScript = null;
    }
}
