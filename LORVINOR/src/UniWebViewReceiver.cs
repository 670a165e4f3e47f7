/*
 * Listens for web view messages. A "close" message closes the current announcement, first storing
 * the disable time and view count for the URL when the page reports dontShowCheckbox as true.
 */
using UnityEngine;

public class UniWebViewReceiver : MonoBehaviour {
    public UniWebView webView;

    void Start() {
        webView.OnReceivedMessage += OnReceivedMessage;
    }

    void OnReceivedMessage(UniWebView view, UniWebViewMessage message) {
        Debug.LogError(message.rawMessage);
		// The handler removes itself on the first message of any path, so later messages, even a
		// later close, are not received.
		webView.OnReceivedMessage -= OnReceivedMessage;
        if (string.Equals(message.path, "close")) {
            if (message.args.ContainsKey("dontShowCheckbox") && bool.Parse(message.args["dontShowCheckbox"])) {
                CustomPlayerPrefs.SetAnnouncementDisabledTime(view.url, System.DateTime.Now);
                CustomPlayerPrefs.SetAnnouncementViewCount(view.url);
            }
            AnnouncementManager.Instance.CloseCurrentAnnouncement();
        }
    }
}
