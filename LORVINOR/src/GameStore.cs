using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Currency;
using FENREREN.InAppPurchase;

using LORVINOR.Base;
using LORVINOR.Services;

public class GameStore : MonoBehaviour
{
	public enum STORE_TYPE
	{
		STANDARD = 0,
		PREMIUM,
		HEART,
		NONE
	}

	private static GameStore _instance;
	public static GameStore Instance
	{
		get
		{
			if (_instance == null)
			{
				var objs = Instantiate(Resources.Load("StoreContainer") as GameObject) as GameObject;
				objs.name = "__GameStore";
				_instance = objs.GetComponent<GameStore>();
			}
			return _instance;
		}
	}
	
	public Transform scrollPanelContainer;
	private GameObject scrollPanleObject;
	public GameObject storeScrollPanelPrefab;
	
	private STORE_TYPE storeType = STORE_TYPE.NONE;
	
	private List<ExchangeRules> exchangeRules = new List<ExchangeRules>();

	private Store aStore;
	
	public UILabel storeTypeLabel;
	
	private bool failed = false;
	private bool displayError = false;
	
	void Start()
	{
		AndroidBackButton.Instance.SetPopupObject(gameObject);
		
		CurrencyCore.Instance.OnRefreshAllBalances += HandleOnRefreshAllBalances;
	}
	
	private bool didGetExchangeRule = false;
	private bool didGetAllProductList = false;
	private bool gotAllProductList = false;
	private void Update()
	{
        if (didGetExchangeRule == true)
        {
        	didGetExchangeRule = false;
			Destroy(scrollPanleObject);
			scrollPanleObject = null;

	        scrollPanleObject = Instantiate(storeScrollPanelPrefab) as GameObject;
	        scrollPanleObject.transform.parent = scrollPanelContainer;
	        scrollPanleObject.transform.localScale = storeScrollPanelPrefab.transform.localScale;
	        scrollPanleObject.transform.localPosition = storeScrollPanelPrefab.transform.localPosition;

			scrollPanleObject.GetComponent<StoreScrollPanelScript>().SetStoreScrollPanelInfo(storeType, exchangeRules);
        }
        
        if (didGetAllProductList == true)
        {
        	didGetAllProductList = false;
			Destroy(scrollPanleObject);
			scrollPanleObject = null;

	        scrollPanleObject = Instantiate(storeScrollPanelPrefab) as GameObject;
	        scrollPanleObject.transform.parent = scrollPanelContainer;
	        scrollPanleObject.transform.localScale = storeScrollPanelPrefab.transform.localScale;
	        scrollPanleObject.transform.localPosition = storeScrollPanelPrefab.transform.localPosition;

			scrollPanleObject.GetComponent<StoreScrollPanelScript>().SetStoreScrollPanelInfo(storeType, aStore);
        }
	}
	
	private void HandleOnRefreshAllBalances (Dictionary<string, int> obj)
	{
		LoadingSpinner.Instance.DisableLoadingSpinner();
	}
	
	void OpenAnimation ()
	{
		StartCoroutine(_PlayAnimation("AlertViewOpenAnimation", null));
	}
	
	public void CloseAnimation ()
	{
		StartCoroutine(_PlayAnimation("AlertViewCloseAnimation", new Callback(() =>{
			DestroyView();
		})));
	}
	
	private IEnumerator _PlayAnimation(string _name, Callback callback)
	{
		animation.wrapMode = WrapMode.Once;
		animation.Play(_name);

		while (animation.IsPlaying(_name) == true)
		{
			yield return new WaitForEndOfFrame();
		}

		if (callback != null)
		{
			callback();
		}
	}
	
	private void DestroyView ()
	{
		AndroidBackButton.Instance.PopObject();

		CurrencyCore.Instance.OnRefreshAllBalances -= HandleOnRefreshAllBalances;
		Destroy(gameObject);
	}

	public static void ShowStore (STORE_TYPE _storeType)
    {
    	Instance._ShowStore(_storeType);
    }
	// 決定要顯示金幣 or 寶石 or 體力商店
	void _ShowStore (STORE_TYPE _storeType)
	{
		if(scrollPanleObject != null)
		{
			Destroy(scrollPanleObject);
			scrollPanleObject = null;		
		}
		// 顯示哪一個商店的畫面
	    storeType = _storeType;
		if (storeType == STORE_TYPE.PREMIUM)
		{
			storeTypeLabel.text = Language.Get("LOC_STORE_TITLE_GEMS");

			#if UNITY_IOS
				StoreType _aStoreType = StoreType.Apple;
			#else
				StoreType _aStoreType = StoreType.Google;
			#endif
			_aStoreType = StoreType.Google;

			// 向IAPCore要購物清單
			string[] SKUList = GetSKUList(_aStoreType);
			StoreService.Instance.storeAgent.OnBillingNotSupportedEvent -= OnBillingNotSupportedEvent;
			GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailedEvent;
			StoreService.Instance.storeAgent.OnBillingNotSupportedEvent += OnBillingNotSupportedEvent;
			GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
			// 向Store拿產品的明細
			if (SKUList != null && SKUList.Length > 0 && gotAllProductList == false)
			{
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
				StoreService.Instance.GetProductsFromStore(SKUList, OnGetProductListSuccessed, OnGetProductListFail);
			}
			else
			{
				OnGetProductListSuccessed();
			}
		}
		// 拿到兩種貨幣中的「換算率」
		else
		{
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			if (storeType == STORE_TYPE.STANDARD)
			{
				storeTypeLabel.text = Language.Get("LOC_STORE_TITLE_COINS");
			}
			else if (storeType == STORE_TYPE.HEART)
			{
				storeTypeLabel.text = Language.Get("LOC_STORE_TITLE_HEARTS");
			}
			
			CurrencyCore.Instance.GetExchangeRules("Gem", GotExchangeRules);
		}
	}
	
	void GotExchangeRules (List<ExchangeRules> rules)
	{
		exchangeRules.Clear();

		foreach (var rule in rules)
		{
			var dict = CurrencyCore.Instance.currencyInfoDict;
			if (dict.ContainsKey(rule.ToCurrencyId))
			{
				if (storeType == STORE_TYPE.STANDARD && dict[rule.ToCurrencyId].Name.Equals("Coin"))
				{
					exchangeRules.Add(rule);
				}
				else if (storeType == STORE_TYPE.HEART && dict[rule.ToCurrencyId].Name.Equals("Heart"))
				{
					exchangeRules.Add(rule);
				}
			}
		}
		didGetExchangeRule = true;
	}
	
	string[] GetSKUList (StoreType _aStoreType)
	{
		List<Store> stores = new List<Store>(IAPCore.Instance.IAPStoresDict.Values);
		string[] SKUList = null;
		
		foreach (var store in stores)
		{
			if (store.Name.ToLower() == _aStoreType.ToString().ToLower())
			{	// FENREREN.InAppPurchase.Store
				aStore = store;
				SKUList = new string[store.Catalog.Count];
				List<Sku> skuList = new List<Sku>(store.Catalog.Values);
				
				for (int i = 0 ; i < skuList.Count ; i++)
				{// FENREREN.InAppPurchase.Sku
					SKUList[i] = skuList[i].Id;					
				}
			}
		}

		return  SKUList;
	}
	
	void OnGetProductListSuccessed()
	{
		failed = false;
		if (gotAllProductList == false)
		{	
			LoadingSpinner.Instance.DisableLoadingSpinner();	
			gotAllProductList = true;		
		}
		didGetAllProductList = true;	
	}
	
	void OnGetProductListFail(string error)
	{
		failed = true;
		displayError = true;
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Debug.LogError("failed products " + error);
	}
	
	void OnBillingNotSupportedEvent (string error)
	{	
		failed = true;
		displayError = true;	
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Debug.LogError("failed products --- " + error);
	}
	
	void OnQueryInventoryFailedEvent (string error)
	{
		failed = true;
		displayError = true;
		LoadingSpinner.Instance.DisableLoadingSpinner();	
		Debug.LogError("failed products --- " + error);	
	}

	void FixedUpdate ()
	{
		if (failed == true && displayError == true)
		{
			displayError = false;
			AlertService.Instance.
				ShowConfirmAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_CANCEL_BUTTON"),
				                	Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"),
        	                    	gameObject, "Retry", AlertSizeType.MID);
		}
	}
	
	void Retry (bool flag)
	{
		if(flag == true)
		{
			Destroy(scrollPanleObject);
			scrollPanleObject = null;
			
			// 重新抓一次aStore
			_ShowStore(storeType);
		}
	}
	
	void OnApplicationPause(bool isPaused)
	{
		if(!isPaused)
		{
			Destroy(scrollPanleObject);
			scrollPanleObject = null;
			
			// 重新抓一次aStore
			_ShowStore(storeType);
		}
	}
	
	void OnDestroy ()
	{
		StoreService.Instance.storeAgent.OnBillingNotSupportedEvent -= OnBillingNotSupportedEvent;
		GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailedEvent;
			
		scrollPanelContainer = null;
		storeScrollPanelPrefab = null;
		storeTypeLabel = null;

		Resources.UnloadUnusedAssets();
	}
}
