/*
 * Fills a store scroll panel either with exchange rules for coin or heart trades or with the SKUs
 * of a store catalog, passing the item count to the base panel's Show. SetUpCell later hands each
 * cell its item by index from whichever list matches storeType.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.InAppPurchase;

public class StoreScrollPanelScript : ScrollPanel {
	
	private GameStore.STORE_TYPE storeType;
	private List<ExchangeRules> exchangeRules;
	private List<Sku> skuList = new List<Sku>();

	void Start () {
	}
	
	public void SetStoreScrollPanelInfo(GameStore.STORE_TYPE _storeType, List<ExchangeRules> rules) {
		this.storeType = _storeType;
		this.exchangeRules = rules;
		
		// A null or empty rule list shows nothing, but the spinner is turned off either way.
		if (exchangeRules != null && exchangeRules.Count > 0) {
			int _totalAssets = exchangeRules.Count;
			Show(_totalAssets);
		}
		LoadingSpinner.Instance.DisableLoadingSpinner();
	}
	
	public void SetStoreScrollPanelInfo(GameStore.STORE_TYPE _storeType, Store _store) {
		this.storeType = _storeType;
		foreach (string key in _store.Catalog.Keys) {
			skuList.Add(_store.Catalog[key]);
		}
		if (skuList != null || skuList.Count > 0) {
			// Sorted ascending by first currency count so cells run from small to large; for
			// example, 500, 100, 1200 becomes 100, 500, 1200. Each Sku needs at least one
			// currency.
			skuList.Sort((a, b) => a.Currencies[0].Count.CompareTo(b.Currencies[0].Count));
			int _totalAssets = skuList.Count;
			Show(_totalAssets);
		}
	}
	
	/// <summary>
	/// The cell index reads skuList for PREMIUM and exchangeRules for STANDARD or HEART, matching how
	/// the panel was filled.
	/// </summary>
	public override void SetUpCell(int _currentIndex, GameObject _aCell) {
		// _currentIndex must be below the count given to Show, or the list lookup throws; other
		// store types leave the cell unchanged.
		CellItemScript _aCellContentInfoScript = _aCell.GetComponent<CellItemScript>();
		if (storeType == GameStore.STORE_TYPE.PREMIUM) {
			_aCellContentInfoScript.SetItem(storeType, skuList[_currentIndex]);
		} else if (storeType == GameStore.STORE_TYPE.STANDARD || storeType == GameStore.STORE_TYPE.HEART) {
			_aCellContentInfoScript.SetItem(storeType, exchangeRules[_currentIndex]);
		}
	}
	
	public override void ClearData() {
		base.ClearData();		
	}
	
	public override void SetUpScrollViewSetting() {
	}
}
