/*
 * Drives one confirmation dialog for several store actions: buying a premium SKU with real money,
 * trading gems for coins or hearts by an exchange rule, and custom sell or extra-space prompts
 * that report back to a caller. A static accessor creates the dialog from a resource prefab on
 * demand, and a Show call fills the labels and the fields that OkButtonPressed later reads. A
 * premium purchase runs purchase callback, then consume, then redeem, and the asynchronous
 * callbacks only set flags that Update acts on. Successful paths end by playing the close
 * animation, which destroys the dialog.
 */
using UnityEngine;
using System.Collections;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using FENREREN.Lib.JsonUtil;
using FENREREN.InAppPurchase;

using System;
using System.Collections.Generic;


public class StoreConfirmController : MonoBehaviour {
	
	/// <summary>
	/// Set by the last Show call; OkButtonPressed uses it to choose between a real-money purchase
	/// and a gem conversion, and OnRefreshAllBalances uses it to decide whether hearts must be
	/// granted.
	/// </summary>
	private GameStore.STORE_TYPE storeType;
	private List<ExchangeRules> exchangeRules = new List<ExchangeRules>();
	/// <summary>
	/// Exchange rule for STANDARD or HEART trades; it is null when the dialog was opened with a
	/// Sku.
	/// </summary>
	private ExchangeRules rule;
	/// <summary>
	/// Premium SKU, null when the dialog was opened with a rule; the purchase, consume and redeem
	/// steps all read its Id.
	/// </summary>
	private Sku aSku;

	public GameObject confirmCamera;
	public UILabel titleLabel;
	public UISprite toSymbol;
	public UILabel toCountLabel;
	public UISprite fromSymbol;
	public UILabel fromLable;
	public UILabel detailLabel;

	private static StoreConfirmController _instance;
	/// <summary>
	/// Pieces joined into the store title and detail text; each ends in a space, so a STANDARD
	/// trade shows "Trade Gems for Coins ? ".
	/// </summary>
	private static string trade = "Trade ";
	private static string buy = "Buy ";
	private static string rubies="Gems ";
	private static string coins = "Coins ";
	private static string hearts = "Hearts ";
	private static string _for = "for ";
	private static string question = "? ";
	private static string dollar = "$ ";

	private Store aStore;
	/// <summary>
	/// Set only by the sell and extra-space show methods; when true, the OK button sends the result
	/// to the caller instead of touching the store.
	/// </summary>
	private bool isCustomStore = false;

	/// <summary>
	/// These flags are written by store callbacks and consumed in Update on a later frame; Update
	/// clears each one after acting on it.
	/// </summary>
	private bool shouldRedeemPurchase = false;
	private bool isRedeemCompleted = false;
	private bool isRedeemFailed = false;
	/// <summary>
	/// Redeem retries left after the first failure; starting from 2, RedeemPurchase runs up to
	/// three times before the error alert appears, and the count is then reset to 2.
	/// </summary>
	private int  retryTime = 2;
	/// <summary>
	/// Stamped when a conversion starts and again when either conversion handler fires; the
	/// difference is posted to analytics.
	/// </summary>
	private DateTime converstionStarTime;
	private DateTime converstionEndTime;
	/// <summary>
	/// Redeem inputs, first set from the purchase callback and then replaced by values taken from
	/// the consumed purchase.
	/// </summary>
	private string purchseSku;
	private string transactionId;
	private string encodedReceipt;
	/// <summary>
	/// Receiver and method name used by the custom prompts' SendMessage callback.
	/// </summary>
	private GameObject target;
	private string callBackFunctionName;
	
	public static StoreConfirmController Instance {
		get {
			// Unity's overloaded == treats a destroyed object as null, so after DestroyView the
			// next access loads and instantiates a fresh dialog from the "StoreConfirmation"
			// resource.
			if (_instance == null) {
				GameObject obj = (GameObject)Instantiate(Resources.Load("StoreConfirmation") as GameObject);
				obj.name = "__StoreConfirmation";
				
				_instance = obj.GetComponent<StoreConfirmController>();
			}
			
			return _instance;
		}
	}

	void Start () {
		// Registers the dialog as the current popup for the Android back button; DestroyView pops
		// that entry again.
		AndroidBackButton.Instance.SetPopupObject( this.gameObject);
	}
	
	void Update() {
		//Redeem puchase
		if (shouldRedeemPurchase) {
			// Each retry sends the same receipt fields again.
			IAPCore.Instance.iapActionHandler.RedeemPurchase(transactionId, purchseSku, encodedReceipt);
			shouldRedeemPurchase = false;
		}
		
		//Redeem Done
		if (isRedeemCompleted) {
			Debug.LogError("Redeem Doen ---");
			// After a successful redeem, the order is: refresh balances, close the dialog, post
			// analytics, then report the price and currency code of the matching listed product;
			// if no listed product matches, only the price report is skipped.
			CurrencyCore.Instance.RefreshAllBalances(0);
			CloseAnimation();
			Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
			_analyticsDict["sku"] = purchseSku;
			AnalyticsManager.Instance.PostEvent("iap_redeem", _analyticsDict);
			isRedeemCompleted = false;
			GoogleSkuInfo _skuInfo = StoreService.Instance.productList.Find(item => {
				return item.productId.Equals(aSku.Id);
			});
			if(_skuInfo!=null)
			{
				
				AdjustHandler.Instance.InAppPurchaseEvent(_skuInfo.productId,1,_skuInfo.price,_skuInfo.priceCurrencyCode,string.Empty);
			}
		} 
		
		//Redeem failed
		if (isRedeemFailed) {
			Debug.LogError("Redeem failed ----");
			// Trace with retryTime 2: the first failure sets it to 1 and retries, the second sets
			// it to 0 and retries, and the third shows the error alert and stops listening for
			// failures.
			if (retryTime > 0) {
				shouldRedeemPurchase = true;
				retryTime--;
				isRedeemFailed = false;
			} else {
				LoadingSpinner.Instance.DisableLoadingSpinner();
				IAPCore.Instance.iapActionHandler.OnRedeemedFailed -= OnRedeemedFailed;
				AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), 
				                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"), 
				                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_DETAIL"), 
				                                   AlertSizeType.MID);
				retryTime = 2;
				isRedeemFailed = false;
			}
		}
	}
	
	void OpenAnimation() {
		StartCoroutine(_PlayAnimation("AlertViewOpenAnimation", null));
	}
	
	public void CloseAnimation() {
		StartCoroutine(_PlayAnimation("AlertViewCloseAnimation", delegate() {
			DestroyView();
			return;
		}));
	}

	/// <summary>
	/// Plays a legacy Animation clip once and polls at the end of each frame until the clip stops,
	/// then runs the callback; a null callback just ends the coroutine.
	/// </summary>
	IEnumerator _PlayAnimation(string _name, Callback callback) {
		animation.wrapMode = WrapMode.Once;
		animation.Play(_name);
		while (animation.IsPlaying(_name)) {
			yield return new WaitForEndOfFrame();
		}
		if (callback != null) {
			callback();
		}
	}
	
	private void DestroyView() {
		// Pops the back-button entry before destroying, matching the registration made in Start.
		AndroidBackButton.Instance.PopObject();
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Static entry points create the dialog on demand through Instance and then fill it; the rule
	/// overload passes a null Sku and the Sku overload passes a null rule.
	/// </summary>
	public static void ShowStoreConfirmation(GameStore.STORE_TYPE _storeType, ExchangeRules _rule) {
		Instance._ShowStoreConfirmation(_storeType, _rule, null);
	}

	public static void ShowStoreConfirmation(GameStore.STORE_TYPE _storeType, Sku _aSku) {
		Instance._ShowStoreConfirmation(_storeType, null, _aSku);
	}

	public static void ShowSellConfirmation(string fromAtlas, string fromSprite, string fromName, string fromPirce, 
	                                        string toAtlas, string toSprite, string toName, string toPrice, GameObject _target, string _callBackFunctionName) {
		Instance._ShowSellConfirmation(fromAtlas, fromSprite, fromName, fromPirce, toAtlas, toSprite, toName, toPrice, _target, _callBackFunctionName);
	}

	public static void ShowExtraSpaceConfirmation(string fromAtlas, string fromSprite, string fromName, string fromPirce, 
	                                              string toAtlas, string toSprite, string toName, string toPrice, GameObject _target, string _callBackFunctionName) {
		Instance._ShowExtraSpaceConfirmation(fromAtlas, fromSprite, fromName, fromPirce, toAtlas, toSprite, toName, toPrice, _target, _callBackFunctionName);
	}

	private void _ShowStoreConfirmation(GameStore.STORE_TYPE _storeType, ExchangeRules _rule, Sku _aSku) {
		this.storeType = _storeType;
		this.rule = _rule;
		this.aSku = _aSku;
		// PREMIUM reads aSku.Currencies[0], so it needs the Sku overload with at least one
		// currency; for example, a count of 100 shows "x 100".
		if (_storeType == GameStore.STORE_TYPE.PREMIUM) {
			titleLabel.text = Language.Get("LOC_BUY_SPACE_DETAIL_CONFIRM");
			toCountLabel.text = "x " + aSku.Currencies[0].Count.ToString();
			toSymbol.spriteName = "icon_gem";
			fromSymbol.gameObject.SetActive(false);
			toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
			fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);

			GoogleSkuInfo info = StoreService.Instance.productList.Find(item => {
				return item.productId.Equals(aSku.Id);
			});

			// Without a listed product whose id matches, the price label and detail text keep
			// whatever they held before.
			if (info != null)
			{
				fromLable.text = "x "+info.price;
				detailLabel.text = Language.Get("LOC_BUY_SPACE_DETAIL_CONFIRM") + " " + rubies + _for + info.price + question;
			}
		} else {
			titleLabel.text = trade;
			toCountLabel.text = "x " + rule.ToUnits.ToString();
			// A store type other than STANDARD or HEART leaves the target icon and detail text
			// unchanged.
			if (_storeType == GameStore.STORE_TYPE.STANDARD) {
				toSymbol.spriteName = "icon_coin";
				detailLabel.text = trade + rubies + _for + coins + question;
			} else if (_storeType == GameStore.STORE_TYPE.HEART) {
				toSymbol.spriteName = "icon_heartPack";
				detailLabel.text = trade + rubies + _for + hearts + question;
			}
			fromSymbol.spriteName = "icon_gem";
			toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
			fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);
			fromLable.text = "x " + rule.FromUnits.ToString();
		}
	}

	void CloseButtonPressed() {
		CloseAnimation();
	}

	void OkButtonPressed() {
		// isCustomStore separates the store flows from the sell and extra-space prompts filled by
		// the other show methods.
		if (!isCustomStore) {
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			if (storeType == GameStore.STORE_TYPE.PREMIUM) {
				// The result arrives in PurchaseResultCallBack; the spinner stays on until a later
				// step turns it off.
				StoreService.Instance.PurchaseProduct(aSku.Id, PurchaseResultCallBack);
				Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
				_analyticsDict["id"] = aSku.Id;
				AnalyticsManager.Instance.PostEvent("iap_purchase", _analyticsDict);
			} else {
				converstionStarTime = DateTime.Now;
				// Both handlers remove both subscriptions, so whichever of success or error fires
				// first ends this conversion.
				CurrencyCore.Instance.OnRefreshAllBalances += OnRefreshAllBalances;
				CurrencyCore.Instance.OnConvertError += OnConvertFailed;
				CurrencyCore.Instance.ConvertCurrency("Gem", 1, rule);
				Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
				_analyticsDict["from"] = "Gem";
				_analyticsDict["from_units"] = rule.FromUnits.ToString();
				_analyticsDict["to"] = rule.ToCurrencyId;
				_analyticsDict["to_units"] = rule.ToUnits.ToString();
				AnalyticsManager.Instance.PostEvent("currency_convert", _analyticsDict);
			}
		} else {
			// With no target, the button does nothing and the dialog stays open.
			if (target != null) {
				target.SendMessage(callBackFunctionName, true, SendMessageOptions.DontRequireReceiver);
				CloseAnimation();
			}
		}

	}

	void OnPurchaseCancelledEvent(string error) {
		LoadingSpinner.Instance.DisableLoadingSpinner();
	}

	void PurchaseResultCallBack(string orderId, string productId, string originalJson) {
		Debug.LogError(orderId + " : " + productId);
		this.purchseSku = productId;
		this.transactionId = orderId;
		this.encodedReceipt = originalJson;
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		// All three values empty counts as a failed purchase; if any one is present, the flow
		// continues to consume and redeem.
		if (string.IsNullOrEmpty(orderId) && string.IsNullOrEmpty(productId) && string.IsNullOrEmpty(originalJson)) {
			LoadingSpinner.Instance.DisableLoadingSpinner();
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), 
			                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"), 
			                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_DETAIL"), 
			                                   AlertSizeType.MID);
		} else {
			Debug.Log("transactionId: " + orderId + ", sku: " + productId);
			// Redeem handlers are attached before consuming, because the consume handler starts
			// the redeem through Update.
			IAPCore.Instance.iapActionHandler.OnRedeemed += OnRedeemed;
			IAPCore.Instance.iapActionHandler.OnRedeemedFailed += OnRedeemedFailed;
			Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
			_analyticsDict["transaction_id"] = orderId;
			_analyticsDict["product_id"] = productId;
			AnalyticsManager.Instance.PostEvent("iap_result", _analyticsDict);
			List<GoogleSkuInfo> idGoogleList = StoreService.Instance.productList;
			// Consumption starts only when aSku.Id matches a listed product, and the loop stops at
			// the first match.
			foreach (GoogleSkuInfo item in idGoogleList)
			{
				if (string.Equals(item.productId, aSku.Id))
				{
					StoreService.Instance.storeAgent.OnConsumePurchaseSucceededEvent += OnConsumePurchaseSucceededEvent;
					StoreService.Instance.storeAgent.ConsumeProduct(aSku.Id);
					break;
				}
			}
		}
	}

	void OnConsumePurchaseSucceededEvent(GooglePurchase purchase) {
		// Detaches first, so this handler runs once per consume request.
		StoreService.Instance.storeAgent.OnConsumePurchaseSucceededEvent -= OnConsumePurchaseSucceededEvent;
		purchseSku = purchase.productId;
		transactionId = purchase.orderId;
		
		//get purchase data
		var purchaseData = new Dictionary<string, object>();
		purchaseData.Add("orderId", purchase.orderId);
		purchaseData.Add("packageName", purchase.packageName);
		purchaseData.Add("productId", purchase.productId);
		purchaseData.Add("purchaseTime", purchase.purchaseTime);
		purchaseData.Add("purchaseState", (int)purchase.purchaseState);
		purchaseData.Add("purchaseToken", purchase.purchaseToken);
		
		// The receipt is the JSON of {purchaseData, dataSignature}, UTF-8 encoded and then Base64
		// encoded; the result becomes the encodedReceipt passed to RedeemPurchase.
		var receiptData = new Dictionary<string, object>();
		receiptData.Add("purchaseData", purchaseData);
		receiptData.Add("dataSignature", purchase.signature);
		byte[] receiptDataBytes = System.Text.Encoding.UTF8.GetBytes(JsonUtil.Serialize(receiptData));
		encodedReceipt = System.Convert.ToBase64String(receiptDataBytes);
		
		GooglePlayReceipt _googlePlayReceipt = new GooglePlayReceipt(transactionId, purchseSku, encodedReceipt);
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		// Update performs the redeem on its next run.
		shouldRedeemPurchase = true;
	}
	
	void OnRedeemed(InAppPurchase _inAppPurchase) {
		Debug.LogError("Redeem Doen");
		// Detaches on success; the failure handler stays attached so that Update can retry.
		IAPCore.Instance.iapActionHandler.OnRedeemed -= OnRedeemed;
		isRedeemCompleted = true;
	}
	
	void OnRedeemedFailed(InAppPurchase _inAppPurchase) {
		Debug.LogError("Redeem failed");
		isRedeemFailed = true;
	}

	/// <summary>
	/// Conversion error path: logs the elapsed TimeSpan text (for example "00:00:01.2500000") and
	/// posts it with succeeded set to false. It then detaches both conversion handlers and turns
	/// off the spinner, but leaves the dialog open.
	/// </summary>
	private void OnConvertFailed(FENRERENError error) {
		converstionEndTime = DateTime.Now;
		Debug.LogError("converstionTimeSpent : " + converstionEndTime.Subtract(converstionStarTime).ToString());
		Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
		_analyticsDict["converstionSucceeded"] = "false";
		_analyticsDict["converstionTime"] = converstionEndTime.Subtract(converstionStarTime).ToString();
		AnalyticsManager.Instance.PostEvent("currency_convert_done", _analyticsDict);
		
		CurrencyCore.Instance.OnRefreshAllBalances -= OnRefreshAllBalances;
		CurrencyCore.Instance.OnConvertError -= OnConvertFailed;
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Debug.LogError(error);
		// A message containing "insufficient" in any letter case switches to a yes/no alert that
		// names MoveToIAP on this object as its callback; only that one alert is shown.
		foreach (string message in error.Messages) {
			if (message.ToLower().Contains("insufficient")) {
				AlertService.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_YES_BUTTON"), 
				                                          Language.Get("LOC_ALERT_NO_BUTTON"), 
				                                          Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"),
				                                          Language.Get("LOC_ALERT_ERROR_GACHA_NEED_GEMS") + ".\n" + Language.Get("LOC_ALERT_BUY_MORE_GEMS"),
				                                          this.gameObject,
				                                          "MoveToIAP",
				                                          AlertSizeType.MID);
				return;
			}
		}
		// Reached only when no message mentions "insufficient".
		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), 
		                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"), 
		                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_DETAIL"), 
		                                   AlertSizeType.MID);
	}

	/// <summary>
	/// Conversion success path, using the same timing, analytics and detach steps as
	/// OnConvertFailed.
	/// </summary>
	private void OnRefreshAllBalances(Dictionary<string, int> balanceDict) {
		converstionEndTime = DateTime.Now;
		Debug.LogError("converstionTimeSpent : " + converstionEndTime.Subtract(converstionStarTime).ToString());
		Dictionary<string, string> _analyticsDict = new Dictionary<string, string>();
		_analyticsDict["converstionSucceeded"] = "true";
		_analyticsDict["converstionTime"] = converstionEndTime.Subtract(converstionStarTime).ToString();
		AnalyticsManager.Instance.PostEvent("currency_convert_done", _analyticsDict);
		CurrencyCore.Instance.OnRefreshAllBalances -= OnRefreshAllBalances;
		CurrencyCore.Instance.OnConvertError -= OnConvertFailed;
		// A heart trade adds one health-pack entitlement per unit in rule.ToUnits, with an empty
		// custom data dictionary shared by every call.
		if (storeType == GameStore.STORE_TYPE.HEART) {
			string currencyType = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name", null);
			Dictionary<string, object> _localCustomData = new Dictionary<string, object>();
			for (int i=0; i<rule.ToUnits; i++) {
				CollectionCore.Instance.entitlementsHandler.AddEntitlement(currencyType, _localCustomData, OnAddHealthPackFailure);
			}
		} else {
			// On the heart path the spinner is not turned off here; OnAddHealthPackFailure turns
			// it off if an entitlement fails.
			LoadingSpinner.Instance.DisableLoadingSpinner();
		}
		CloseAnimation();
	}

	/// <summary>
	/// Receives the yes/no answer from the insufficient-gems alert: true opens the premium store,
	/// and either answer closes this dialog.
	/// </summary>
	void MoveToIAP(bool isConfiremd) {
		if (isConfiremd) {
			GameStore.ShowStore(GameStore.STORE_TYPE.PREMIUM);	
		}
		CloseAnimation();
	}

	/// <summary>
	/// Shared failure callback for every health-pack entitlement request, so each failed call
	/// requests its own alert.
	/// </summary>
	private void OnAddHealthPackFailure(FENRERENError error) {
		LoadingSpinner.Instance.DisableLoadingSpinner();
		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), 
		                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"), 
		                                   Language.Get("LOC_ALERT_ERROR_PURCHASE_DETAIL"), 
		                                   AlertSizeType.MID);
	}

	/// <summary>
	/// Sell prompt: the OK button then sends true to _callBackFunctionName on _target. An empty
	/// atlas name keeps the current atlas, and an empty sprite name hides that icon.
	/// </summary>
	void _ShowSellConfirmation(string fromAtlas, string fromSprite, string fromName, string fromCount, 
	                           string toAtlas, string toSprite, string toName, string toPrice, GameObject _target, string _callBackFunctionName) {
		confirmCamera.SetActive(true);
		target = _target;
		callBackFunctionName = _callBackFunctionName;

		
		isCustomStore = true;
		titleLabel.text = Language.Get("LOC_COLLECTION_TITLE_SELL");
		if (!string.IsNullOrEmpty(fromAtlas)) {
			UIAtlas _aUIAtlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", fromAtlas);
			fromSymbol.atlas = _aUIAtlas;
		}
		if (!string.IsNullOrEmpty(fromSprite)) {
			fromSymbol.spriteName = fromSprite;
			fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);
		} else {
			fromSymbol.gameObject.SetActive(false);
		}
		fromLable.text = "- " + fromCount;
		
		if (!string.IsNullOrEmpty(toAtlas)) {
			UIAtlas _aUIAtlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", toAtlas);
			toSymbol.atlas = _aUIAtlas;
		}
		if (!string.IsNullOrEmpty(toSprite)) {
			toSymbol.spriteName = toSprite;
			toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
		} else {
			toSymbol.gameObject.SetActive(false);
		}
		toCountLabel.text = "x " + toPrice;
		// toPrice must be integer text, or int.Parse throws. Values above 1 pluralise the name:
		// toPrice "3", toName "Coin", fromCount "2" and fromName "Sword" give "x 3" and "... 2
		// Sword for 3 Coins?".
		if (int.Parse(toPrice) > 1) {
			toName += "s";
		}
		detailLabel.text = Language.Get("LOC_SELL_CONFIRM_DETAIL") + " " + fromCount + " " + fromName + " for " + toPrice + " " + toName + "?";
	}
	
	/// <summary>
	/// Extra-space prompt: like the sell prompt, but sprites are always set on the current atlases
	/// and nothing is hidden or pluralised. The text puts the target amount before the cost, for
	/// example "... 10 Slot for 50 Gem?".
	/// </summary>
	void _ShowExtraSpaceConfirmation(string fromAtlas, string fromSprite, string fromName, string fromPirce, 
	                                 string toAtlas, string toSprite, string toName, string toPrice, GameObject _target, string _callBackFunctionName) {
		confirmCamera.SetActive(true);
		target = _target;
		callBackFunctionName = _callBackFunctionName;

		isCustomStore = true;
		titleLabel.text = Language.Get("LOC_BUY_SPACE_TITLE_CONFIRM");
		
		fromSymbol.spriteName = fromSprite;
		fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);
		fromLable.text = "x " + fromPirce;
		
		toSymbol.spriteName = toSprite;
		toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
		toCountLabel.text = "x " + toPrice;
		detailLabel.text = Language.Get("LOC_BUY_SPACE_DETAIL_CONFIRM") + " " + toPrice + " " + toName + " for " + fromPirce + " " + fromName + "?";
	}

	void OnDisable() {
		// Unity calls OnDisable before OnDestroy, so this also runs when DestroyView removes the
		// dialog.
		UIPositionHelpUtil.EnableUICamera("2DCamera", false, false);
	}
	
	void OnDestroy() {
		confirmCamera = null;
		titleLabel = null;
		toSymbol = null;
		toCountLabel = null;
		fromSymbol = null;
		fromLable = null;
		detailLabel = null;
	}
}
