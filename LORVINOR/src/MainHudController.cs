/*
 * Keeps the HUD's coin and gem labels in step with CurrencyCore. Start fills them from the cached
 * balance dictionary, using 0 for a missing currency, subscribes to both refresh events, requests
 * a full refresh, and records the current scene name on AppController. OnDestroy removes the
 * subscriptions. The add buttons open the matching store page, and the home button hands the exit
 * to the first scene controller it finds, or else loads MainScene.
 */
using UnityEngine;

using LORVINOR.Base;

public class MainHudController : MonoBehaviour {
    public UILabel currencyLabel;
    public UILabel premiumLabel;
	// Use this for initialization
	void Start () {
        if (Singleton<CurrencyCore>.Instance.balanceDict.ContainsKey("Coin"))
        {
            currencyLabel.text = Singleton<CurrencyCore>.Instance.balanceDict["Coin"].ToString();
        }
        else {
            currencyLabel.text = "0";
        }

        if (Singleton<CurrencyCore>.Instance.balanceDict.ContainsKey("Gem"))
        {
            premiumLabel.text = Singleton<CurrencyCore>.Instance.balanceDict["Gem"].ToString();
        }
        else {
            premiumLabel.text = "0";
        }

		// Subscribing before RefreshAllBalances(0) means a result raised during that call still
		// reaches these handlers.
		Singleton<CurrencyCore>.Instance.OnRefreshAllBalances += HandleOnRefreshAllBalances;
        Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance;
        Singleton<CurrencyCore>.Instance.RefreshAllBalances(0);

        Singleton<AppController>.Instance.sceneNameBeforeStore = Application.loadedLevelName;
    }

    void OnDestroy()
    {
        // Removing the handlers stops CurrencyCore from calling into this destroyed HUD, whose
        // labels are nulled just below.
        if (Singleton<CurrencyCore>.Instance != null)
        {
            Singleton<CurrencyCore>.Instance.OnRefreshAllBalances -= HandleOnRefreshAllBalances;
            Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
        }
        currencyLabel = null;
        premiumLabel = null;
    }

    /// <summary>
    /// Only "Coin" and "Gem" update a label; other currency names are ignored.
    /// </summary>
    void HandleOnRefreshOneBalance(string currenyName, int balance) {
        if(currenyName == "Coin")
            currencyLabel.text = balance.ToString();
        else if(currenyName == "Gem")
            premiumLabel.text = balance.ToString();
    }

	void HandleOnRefreshAllBalances (System.Collections.Generic.Dictionary<string, int> obj)
	{
        if (obj.ContainsKey("Coin"))
        {
            currencyLabel.text = obj["Coin"].ToString();
        }
        premiumLabel.text = obj["Gem"].ToString();
	}
	
	void AddCoinButtonPressed() {
        GameStore.ShowStore(GameStore.STORE_TYPE.STANDARD);
	}
	
	void AddGemButtonPressed() {
        GameStore.ShowStore(GameStore.STORE_TYPE.PREMIUM);
	}

    void AddHeartButtonPressed() {
        GameStore.ShowStore(GameStore.STORE_TYPE.HEART);
    }

    /// <summary>
    /// Controllers are checked in a fixed order (collection, then matchmaking, then game preview),
    /// and only the first one found handles home. While the preview's tutorial is on, the button
    /// does nothing.
    /// </summary>
    void HomeButtonPressed() {
        GameObject collectionCotroller = GameObject.Find("CollectionSceneController");
        if (collectionCotroller != null)
        {
            collectionCotroller.GetComponent<CollectionTeamListSaveScript>().OnExitCollection();
        }
        else if (GameObject.Find("MatchakingController")!=null)
        {
            GameObject.Find("MatchakingController").GetComponent<MatchmakingController>().BackToMain();
        }
        else if(GameObject.Find("GamePreview_v2")!=null)
        {
            if (!GameObject.Find("GamePreview_v2").GetComponent<GamePreviewController>().isTutorialOn)
            {
                GameObject.Find("GamePreview_v2").GetComponent<GamePreviewController>().OnCloseGamePreview();
            }
        }
        else
        {
            // get back to main scene
            SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
        }     
    }
}
