/*
 * On click, closes the open announcement so AnnouncementManager can show the next.
 */
using UnityEngine;

public class CloseAnnouncementScript : MonoBehaviour {

    void OnClick() {
        AnnouncementManager.Instance.CloseCurrentAnnouncement();
    }
}
