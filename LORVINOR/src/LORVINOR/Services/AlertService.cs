/*
 * Builds the popup's objects under this singleton on first use and reuses them for every alert.
 * Each public overload only chooses the button texts, callback target and size, then funnels into
 * Show. Show overwrites the labels, mode and callback, so the callback of an alert still open is
 * dropped. The buttons reach the service through Instance, and Close hides the view and answers
 * the stored target.
 */
using LORVINOR.Base;
using UnityEngine;

namespace LORVINOR.Services
{
    /// <summary>
    /// The alert popup: a title, a message and an OK button, or confirm and cancel buttons. A button
    /// closes the popup and sends the callback method to its target: true for OK or confirm, false
    /// for cancel. A new alert replaces the one on screen.
    /// </summary>
    public class AlertService : Singleton<AlertService>
    {
        /// <summary>
        /// Set by Show and reset to None by Close, so it tells whether an alert is open. sizeType
        /// is not reset.
        /// </summary>
        public AlertConfirmType confirmType;
        public AlertSizeType sizeType;

        private GameObject alertView;
        private UILabel titleLabel, messageLabel, okLabel, cancelLabel;
        private GameObject callbackTarget;
        private string callbackMethod;

        public void ShowAlertBox(string title, string message, AlertSizeType size)
        {
            Show(AlertConfirmType.Done, Language.Get("LOC_ALERT_OK"), null, title, message, null, null, size);
        }

        public void ShowAlertBox(string buttonText, string title, string message, AlertSizeType size)
        {
            Show(AlertConfirmType.Done, buttonText, null, title, message, null, null, size);
        }

        public void ShowAlertBox(string title, string message, GameObject target, string method, AlertSizeType size = AlertSizeType.MID)
        {
            Show(AlertConfirmType.Done, Language.Get("LOC_ALERT_OK"), null, title, message, target, method, size);
        }

        public void ShowAlertBox(string buttonText, string title, string message, GameObject target, string method, AlertSizeType size)
        {
            Show(AlertConfirmType.Done, buttonText, null, title, message, target, method, size);
        }

        public void ShowConfirmAlertBox(string okText, string cancelText, string title, string message, GameObject target, string method, AlertSizeType size = AlertSizeType.MID)
        {
            Show(AlertConfirmType.YesOrNO, okText, cancelText, title, message, target, method, size);
        }

        private void Show(AlertConfirmType type, string okText, string cancelText, string title, string message, GameObject target, string method, AlertSizeType size)
        {
            // Everything is built only once. The label fields are assigned together with
            // alertView, so they are valid whenever alertView is.
            if (alertView == null)
            {
                alertView = new GameObject("AlertView");
                alertView.transform.parent = transform;
                titleLabel = AddChild<UILabel>("Title");
                messageLabel = AddChild<UILabel>("Message");
                okLabel = AddChild<UILabel>("OkButton");
                // Each button's result is the value Close passes to the callback: true for OK,
                // false for cancel.
                okLabel.gameObject.AddComponent<AlertButton>().result = true;
                cancelLabel = AddChild<UILabel>("CancelButton");
                cancelLabel.gameObject.AddComponent<AlertButton>().result = false;
            }
            confirmType = type;
            sizeType = size;
            titleLabel.text = title;
            messageLabel.text = message;
            okLabel.text = okText;
            // In Done mode cancelText is null, and the cancel button is hidden on the next step.
            cancelLabel.text = cancelText;
            cancelLabel.gameObject.SetActive(type == AlertConfirmType.YesOrNO);
            callbackTarget = target;
            callbackMethod = method;
            alertView.SetActive(true);
        }

        /// <summary>
        /// Must run after alertView exists, because each child is parented to it.
        /// </summary>
        private T AddChild<T>(string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.parent = alertView.transform;
            return child.AddComponent<T>();
        }

        private void Close(bool result)
        {
            alertView.SetActive(false);
            confirmType = AlertConfirmType.None;
            // A null target or an empty method name closes the popup without a callback.
            // DontRequireReceiver means a target lacking that method raises no error.
            if (callbackTarget != null && !string.IsNullOrEmpty(callbackMethod))
            {
                callbackTarget.SendMessage(callbackMethod, result, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// An alert button; NGUI sends it OnClick.
        /// </summary>
        private class AlertButton : MonoBehaviour
        {
            public bool result;

            void OnClick()
            {
                // Reaches the owning service through the static singleton rather than a stored
                // reference.
                Instance.Close(result);
            }
        }
    }
}
