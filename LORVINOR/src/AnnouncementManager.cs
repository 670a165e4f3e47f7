/*
 * Shows a list of announcement URLs one at a time in web views. LoadAnnouncement only stores the
 * list, and DisplayAnnouncements instantiates the prefab for the entry at index and loads that URL
 * into its UniWebView. CloseCurrentAnnouncement destroys the view, advances index and tries the
 * next one. alreadyDisplayed keeps a non-forced call from opening a second view. LoadAnnouncement
 * does not reset index, so once index passes the end nothing more is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Base;

[Prefab("AnnouncementManager")]
public class AnnouncementManager : Singleton<AnnouncementManager>
{
    public GameObject announcementPrefab;

    private int index = 0;

    private bool alreadyDisplayed = false;

    private List<string> announcementUrls;

    private GameObject currentAnnouncementObject;

    void Awake()
    {
        if (GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "AnnouncementManager"))
        {
            return;
        }
        DontDestroyOnLoad(gameObject);
        alreadyDisplayed = false;
        index = 0;
    }

    public void LoadAnnouncement(List<string> urls)
    {
        announcementUrls = urls;

        // no automatic display.
    }

    public void DisplayAnnouncements(bool force)
    {
        if (force || !alreadyDisplayed)
        {
            if (announcementUrls != null && announcementUrls.Count > 0 && index < announcementUrls.Count)
            {
                // A null or empty URL shows nothing and leaves index and alreadyDisplayed
                // unchanged.
                if (!String.IsNullOrEmpty(announcementUrls[index]))
                {
                    currentAnnouncementObject = (GameObject) Instantiate(announcementPrefab, transform.position, Quaternion.identity);
                    alreadyDisplayed = true;

                    UniWebView uniWebView = currentAnnouncementObject.GetComponent<UniWebView>();
                    if (uniWebView != null)
                    {
                        uniWebView.url = announcementUrls[index];
                        uniWebView.Load();
                    }       
                }
            }
            
        }
    }

    public void CloseCurrentAnnouncement()
    {
        if (currentAnnouncementObject != null)
        {
            Destroy(currentAnnouncementObject);
        }

        // move on to next
        index++;
        alreadyDisplayed = false;
        DisplayAnnouncements(false);
    }
}
