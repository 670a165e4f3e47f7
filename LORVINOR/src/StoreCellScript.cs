/*
 * Builds one store section. It widens its collider to the screen width, and SetCell turns each
 * exchange rule or Sku in a list into a cell item made from the prefab. Each item is titled by
 * store type and placed at height itemyPos[i]. Standard and heart stores hand the rule to the
 * item, premium stores hand it the Sku, and the unused argument is null.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.InAppPurchase;

using ExitGames.Client.Photon;
using LORVINOR.Base;

public class StoreCellScript : MonoBehaviour
{
	public UILabel storeTypeNameLabel;
	public float[] itemyPos;
	public GameObject cellItemPrefab;
		
	public string gemStoreTitle = "Purchase Gems";
	public string coinStoreTitle = "Trade for Coins";
	public string heartStoreTitle = "Trade for Hearts";
	
	private GameStore.STORE_TYPE storeType;
	
	private GameObject item1;
	private GameObject item2;
	private GameObject item3;
	private GameObject item4;
	
	public BoxCollider collider;
	
	void Awake()
	{
		// Only the width changes; the collider keeps its prefab height and depth.
		collider.size = new Vector3(UIPositionHelpUtil.GetScreenWidth(), collider.size.y, collider.size.z);
	}
	
	public void SetCell (GameStore.STORE_TYPE _type, List<ExchangeRules> _list)
	{
		storeType = _type;
		// itemyPos needs at least as many entries as the list, since entry i reads itemyPos[i].
		for (int i = 0; i < _list.Count; i++)
		{
			if (item1 == null)
			{
				SetAndPositionRegularButton(item1, itemyPos[i], _list[i], null);
			}
			else if (item2 == null)
			{
				SetAndPositionRegularButton(item2, itemyPos[i], _list[i], null);
			}
			else if (item3 == null)
			{
				SetAndPositionRegularButton(item3, itemyPos[i], _list[i], null);
			}
			else if (item4 == null)
			{
				SetAndPositionRegularButton(item4, itemyPos[i], _list[i], null);
			}
		}
	}
	
	public void SetCell (GameStore.STORE_TYPE _type, List<Sku> _list)
	{
		storeType = _type;
		for (int i = 0; i < _list.Count; i++)
		{
			if (item1 == null)
			{
				SetAndPositionRegularButton(item1, itemyPos[i], null, _list[i]);
			}
			else if (item2 == null)
			{
				SetAndPositionRegularButton(item2, itemyPos[i], null, _list[i]);
			}
			else if (item3 == null)
			{
				SetAndPositionRegularButton(item3, itemyPos[i], null, _list[i]);
			}
			else if (item4 == null)
			{
				SetAndPositionRegularButton(item4, itemyPos[i], null, _list[i]);
			}
		}
	}
	
	/// <summary>
	/// Work happens only when targetObject is null; the section title is rewritten for each item
	/// created, from the store type SetCell stored.
	/// </summary>
	void SetAndPositionRegularButton (GameObject targetObject, float yPos, ExchangeRules rule, Sku aSku)
	{
		if (targetObject == null)
		{
			if (storeType == GameStore.STORE_TYPE.PREMIUM)
			{
				storeTypeNameLabel.text = gemStoreTitle;
			}
			else if (storeType == GameStore.STORE_TYPE.STANDARD)
			{
				storeTypeNameLabel.text = coinStoreTitle;
			}
			else if (storeType == GameStore.STORE_TYPE.HEART)
			{
				storeTypeNameLabel.text = heartStoreTitle;
			}
			
			// Created from cellItemPrefab with this cell passed as the parent argument; only y
			// changes, while x and z keep the instance's own values.
			targetObject = ScrollPanel.UIToolsInstantiate(cellItemPrefab, gameObject);
			targetObject.transform.localPosition = new Vector3(targetObject.transform.localPosition.x, yPos, targetObject.transform.localPosition.z);
		
			CellItemScript item = targetObject.GetComponent<CellItemScript>();
			
			// For NONE the item is still created, but neither SetItem overload runs.
			if (storeType == GameStore.STORE_TYPE.STANDARD || storeType == GameStore.STORE_TYPE.HEART)
			{
				item.SetItem(storeType, rule);
			}
			else if (storeType == GameStore.STORE_TYPE.PREMIUM)
			{
				item.SetItem(storeType, aSku);	
			}
		}
	}
	
	private void OnDestroy ()
	{
		storeTypeNameLabel = null;
		itemyPos = null;
		cellItemPrefab = null;
		collider = null;
	}	
}
