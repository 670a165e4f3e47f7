/*
 * Fills one cell of a collection grid with buttons cloned from buttonPrefab. Each button goes to
 * the x offset in buttonXPositions that matches its list index and is scaled to 0.8 in x and y.
 * SetUpButtons works on entitlement lists: a non-null entry gets a button bound to that
 * entitlement, and a null entry gets an extra-space button. SetUpButtonsForAsset does the same job
 * for asset descriptions. Both methods check the four button fields in order and act on the first
 * one that is null. OnDestroy drops every reference the component holds.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN;
public class CollectoinCellScript : MonoBehaviour
{
	public GameObject buttonPrefab;
	public GameObject button1Object;
	public GameObject button2Object;
	public GameObject button3Object;
	public GameObject button4Object;

	public float[] buttonXPositions;
	/// <summary>
	/// Stays -1 until SetUpButtons runs. It is then handed to every entitlement button through
	/// SetEntitlement.
	/// </summary>
	private int currentlyShowingTeamIndex = -1;

	/// <summary>
	/// An entry's x position is read from buttonXPositions at the same index. A list that runs past
	/// the end of that array throws once such an entry reaches one of the branches below.
	/// </summary>
	public void SetUpButtons(List<Entitlement> _list, int _currentlyShowingTeamIndex, Dictionary<string, UIAtlas> _spriteAtlasDict,Camera pet3DCamera)
	{
		currentlyShowingTeamIndex = _currentlyShowingTeamIndex;
		float width = UIRelatedHelper.GetScreenWidth()/4;
		float space = width - 10f;
		float xStartPos = (UIRelatedHelper.GetScreenWidth()-(space*3)) / 2;
		float posX = -(UIRelatedHelper.GetScreenWidth()/2)+ xStartPos;

		for(int i=0; i<_list.Count;i++)
		{
			// Non-null entries become entitlement buttons. Null entries fall through to the checks
			// below and become extra-space buttons.
			if(_list[i]!=null)
			{
				if(button1Object == null)
				{
					SetAndPositionRegularButton(button1Object, buttonXPositions[i], _list[i],_spriteAtlasDict,pet3DCamera);
				}
				else if(button2Object == null)
				{
					SetAndPositionRegularButton(button2Object, buttonXPositions[i], _list[i],_spriteAtlasDict,pet3DCamera);
				}
				else if(button3Object == null)
				{
					SetAndPositionRegularButton(button3Object, buttonXPositions[i], _list[i],_spriteAtlasDict,pet3DCamera);
				}
				else if(button4Object == null)
				{
					SetAndPositionRegularButton(button4Object, buttonXPositions[i], _list[i],_spriteAtlasDict,pet3DCamera);
				}
				// Skips the extra-space checks so a non-null entry never also produces a
				// placeholder button.
				continue;
			}
			if(button1Object == null)
			{
				SetAndPositionExtraSpaceButton(button1Object, buttonXPositions[i]);
				continue;
			}
			if(button2Object == null)
			{
				SetAndPositionExtraSpaceButton(button2Object, buttonXPositions[i]);
				continue;
			}
			if(button3Object == null)
			{
				SetAndPositionExtraSpaceButton(button3Object, buttonXPositions[i]);
				continue;
			}
			if(button4Object == null)
			{
				SetAndPositionExtraSpaceButton(button4Object, buttonXPositions[i]);
				continue;
			}
		}
	}

	/// <summary>
	/// Does nothing unless targetObject is null. Otherwise it clones the prefab with this cell's
	/// GameObject, places the clone, binds the entitlement and the team index, and shrinks it to
	/// 0.8 in x and y with z left at 1.
	/// </summary>
	private void SetAndPositionRegularButton(GameObject targetObject, float xPos, Entitlement aEntitlement,Dictionary<string, UIAtlas> _spriteAtlasDict,Camera pet3DCamera)
	{
		
		if(targetObject==null)
		{
			targetObject = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
			// Only x is changed. The clone keeps the prefab's own y and z, so every button in the
			// cell shares one row.
			targetObject.transform.localPosition = new Vector3(xPos, targetObject.transform.localPosition.y,targetObject.transform.localPosition.z) ;

			CollectionCellButtonScript tCollectionCell = targetObject.GetComponent<CollectionCellButtonScript>();
			tCollectionCell.SetEntitlement(aEntitlement, currentlyShowingTeamIndex, _spriteAtlasDict,pet3DCamera);
			targetObject.transform.localScale = new Vector3(0.8f,0.8f,1);
		}
	}

	/// <summary>
	/// Follows the same create, place and scale steps as SetAndPositionRegularButton, but calls
	/// SetButtonForExtraSpace instead of binding an entitlement.
	/// </summary>
	private void SetAndPositionExtraSpaceButton(GameObject targetObject, float xPos)
	{
		if(targetObject==null)
		{
			targetObject = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
			targetObject.transform.localPosition = new Vector3(xPos,targetObject.transform.localPosition.y,targetObject.transform.localPosition.z) ;

			CollectionCellButtonScript tCollectionCell = targetObject.GetComponent<CollectionCellButtonScript>();
			tCollectionCell.SetButtonForExtraSpace();
			targetObject.transform.localScale = new Vector3(0.8f,0.8f,1);
		}
	}

	/// <summary>
	/// Each new button is stored in the first null field, so the next item moves on to the next
	/// field. Once all four fields are set, the remaining items pass through the loop with no
	/// effect. Example: with all fields null and six items, items 0 to 3 land at
	/// buttonXPositions[0] to [3], and items 4 and 5 are skipped. If button1Object is already set,
	/// item 0 goes into button2Object at buttonXPositions[0].
	/// </summary>
	public void SetUpButtonsForAsset(List<AssetInfo> _list,Dictionary<string, UIAtlas> _spriteAtlasDict)
	{
		float width = UIRelatedHelper.GetScreenWidth()/4;
		float space = width - 10f;
		float xStartPos = (UIRelatedHelper.GetScreenWidth()-(space*3)) / 2;
		float posX = -(UIRelatedHelper.GetScreenWidth()/2)+ xStartPos;

		for(int i=0; i<_list.Count;i++)
		{
			if(button1Object == null)
			{
				button1Object = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
				button1Object.transform.localPosition = new Vector3(buttonXPositions[i], button1Object.transform.localPosition.y,button1Object.transform.localPosition.z) ;
				button1Object.transform.localScale = new Vector3(0.8f,0.8f,1);

				CollectionCellButtonScript tCollectionCell = button1Object.GetComponent<CollectionCellButtonScript>();
				tCollectionCell.SetAssetInfo(_list[i], _spriteAtlasDict);
				continue;
			}

			if(button2Object == null)
			{
				button2Object = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
				button2Object.transform.localPosition = new Vector3(buttonXPositions[i], button2Object.transform.localPosition.y,button2Object.transform.localPosition.z) ;
				button2Object.transform.localScale = new Vector3(0.8f,0.8f,1);

				CollectionCellButtonScript tCollectionCell = button2Object.GetComponent<CollectionCellButtonScript>();
				tCollectionCell.SetAssetInfo(_list[i], _spriteAtlasDict);
				continue;
			}

			if(button3Object == null)
			{
				button3Object = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
				button3Object.transform.localPosition = new Vector3(buttonXPositions[i], button3Object.transform.localPosition.y,button3Object.transform.localPosition.z) ;
				button3Object.transform.localScale = new Vector3(0.8f,0.8f,1);

				CollectionCellButtonScript tCollectionCell = button3Object.GetComponent<CollectionCellButtonScript>();
				tCollectionCell.SetAssetInfo(_list[i], _spriteAtlasDict);
				continue;
			}

			if(button4Object == null)
			{
				button4Object = ScrollPanel.UIToolsInstantiate(buttonPrefab, this.gameObject);
				button4Object.transform.localPosition = new Vector3(buttonXPositions[i], button4Object.transform.localPosition.y,button4Object.transform.localPosition.z) ;
				button4Object.transform.localScale = new Vector3(0.8f,0.8f,1);

				CollectionCellButtonScript tCollectionCell = button4Object.GetComponent<CollectionCellButtonScript>();
				tCollectionCell.SetAssetInfo(_list[i], _spriteAtlasDict);
				continue;
			}
		}
	}

	/// <summary>
	/// Only clears the fields. The button objects themselves are not destroyed here.
	/// </summary>
	void OnDestroy()
	{
		buttonPrefab=null;
		button1Object=null;
		button2Object=null;
		button3Object=null;
		button4Object=null;
		
	}
}
