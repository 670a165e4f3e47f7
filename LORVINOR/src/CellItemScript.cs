/*
 * Fills one store row, either a gem-for-coins or gem-for-hearts trade from an exchange rule or a
 * gem pack priced from a Sku. The store type saved by SetItem decides which stored object
 * TradeButtonPressed passes to the confirmation dialog, so SetItem must run before a press.
 */
using UnityEngine;
using System;
using FENREREN.Core;
using FENREREN.Currency;
using FENREREN.InAppPurchase;

using LORVINOR.Base;
using LORVINOR.Services;

public class CellItemScript : MonoBehaviour
{
	public UISprite toSymbol;
	public UILabel toCountLabel;
	public UISprite fromSymbol;
	public UILabel fromLable;
	public UILabel buyLabel;
	
	private GameStore.STORE_TYPE storeType;
	private ExchangeRules rule;
	private Sku aSku;
	
	public void SetItem( GameStore.STORE_TYPE _storeType, ExchangeRules _rule)
    {
    	storeType = _storeType;
    	rule = _rule;
    	
    	// The count shows ToUnits, the units received; with ToUnits 100 the label reads "x 100".
    	// Store types other than STANDARD and HEART keep the prefab's target sprite.
    	toCountLabel.text = "x " + rule.ToUnits;
		if (_storeType == GameStore.STORE_TYPE.STANDARD)
		{
			toSymbol.spriteName = "icon_coin";
		}
		else if (_storeType == GameStore.STORE_TYPE.HEART)
		{
			toSymbol.spriteName = "icon_heartPack";
		}
		
		fromSymbol.spriteName = "icon_gem";
		
		// The scales are recomputed after the sprite names change, so the helper is given the
		// sprites as they will be shown.
		toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
		fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);

		fromLable.text = rule.FromUnits.ToString();
    }
	
	public void SetItem( GameStore.STORE_TYPE _storeType, Sku _aSku)
    {
    	storeType = _storeType;
    	aSku = _aSku;

    	// Only the Sku's first currency is shown; for store types other than PREMIUM this label is
    	// the only thing set.
    	toCountLabel.text = "x " + aSku.Currencies[0].Count;
    	if (_storeType == GameStore.STORE_TYPE.PREMIUM)
    	{
			toSymbol.spriteName = "icon_gem";
			fromSymbol.gameObject.SetActive(false);
			toSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(toSymbol, toSymbol.transform.localScale);
			fromSymbol.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(fromSymbol, fromSymbol.transform.localScale);
		
			buyLabel.text = "buy";
			// This text stays when no product in the store list has a productId equal to the Sku
			// id.
			string price = "$999.00";
			var p = StoreService.Instance.productList.Find(item => item.productId.Equals(aSku.Id));
			if (p != null)
			{
				price = p.price;
			}
			
			// The price takes the place of the gem amount, so the label moves to x = -20 and grows
			// 30 wider on each call.
			fromLable.transform.localPosition = new Vector3(-20, fromLable.transform.localPosition.y, fromLable.transform.localPosition.z);
			fromLable.lineWidth += 30;
			fromLable.text = price;
    	}
    }
    
	private void TradeButtonPressed()
	{
		if (storeType == GameStore.STORE_TYPE.PREMIUM)
		{
			StoreConfirmController.ShowStoreConfirmation(storeType, aSku);
		}
		else
		{
			StoreConfirmController.ShowStoreConfirmation(storeType, rule);
		}
	}
	
    private void OnDestroy()
    {
    	toSymbol = null;
		toCountLabel = null;
		fromSymbol = null;
		fromLable = null;
		buyLabel = null;
    }
}
