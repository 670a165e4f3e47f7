/*
 * Game over screen logic. It listens for balance refreshes and shows the Coin balance with the
 * configured currency name. PayContinue debits one Coin. On success it posts an analytics event,
 * retries the battle and removes this screen. On error it logs the error and shows an alert.
 * DoneClick loads MainScene.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Currency;
using FENREREN.Core.Analytics;
using FENREREN.Core;

public class GameOverController : MonoBehaviour {

    public UILabel currencyLabel;
    // Use this for initialization
    void Start () {
        Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance1;
    }

    private void HandleOnRefreshOneBalance1 (string name, int balance)
    {
        if (currencyLabel != null) {
            // Only the Coin balance updates the label, and other currencies are ignored.
            if (name == "Coin") {
                currencyLabel.text = Singleton<ConfigDataManager>.Instance.GetConfigValue("standard_currency_name", null) + ": " + balance;
            }
        }
    }

    void Destroy() {
        if (Singleton<CurrencyCore>.Instance != null) {
            Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance1;
        }
    }

    void PayContinue() {
        // The callback runs when the debit completes, and on failure this screen stays up.
        Singleton<UserCore>.Instance.mUser.Profiles.Current.CurrencyBank.Debit("Coin", 1, delegate(BankReceipt receipt, FENRERENError error) {
            if (error == null) {
                AnalyticsManager.Instance.PostEvent("pay_continue", null);
                SlingGameManager.instance.RetryBattle();
                Destroy (gameObject);
            } else {

			DLog.LogError(error);
                Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), AlertSizeType.MID);
            }
        });
    }

    void DoneClick() {
        Application.LoadLevel ("MainScene");
    }

    void OnDestroy() {
        currencyLabel = null;
    }
}
