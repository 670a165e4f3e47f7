/*
 * Holds up to eight pets chosen for sale, shows them in pet cards with summed coin and gem prices,
 * and sells them one at a time. "CollectionButtonreleased" messages carrying a drop position add
 * or remove pets. The sell button shows a confirmation that is given this object and the name
 * SellConfirmed. SellConfirmed subscribes OnRemovedEntitlement and removes the last selected
 * entitlement, and each removal event starts the next one down to index 0. After the last removal
 * it credits currency, reloads the collection panel and clears the board.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Collections;
using FENREREN.Core.Analytics;
using System.Collections.Generic;

public class SellManagerBoardScript : MonoBehaviour
{
    public UILabel standPriceTag;
    public UILabel premiumPriceTag;
    public UIButton[] itemButtons;
    public UISprite[] bgSprites;
    public PetInfoContainerScript[] aPetInfoContainerScripts;
    public UIButton sellButton;

    /// <summary>
    /// Holds the price sums for the pets currently shown. UpdateButtons recomputes them, and
    /// OnRemovedEntitlement credits them once the sale finishes.
    /// </summary>
    private int standardPrice = 0;
    private int premiumPrice = 0;

    /// <summary>
    /// Its order matches the card slots. SellItemButtonReaction reads entries by slot index.
    /// </summary>
    public List<Entitlement> sellingEntitlementList = new List<Entitlement>();
    /// <summary>
    /// Holds the index of the entitlement currently being removed, counting down to 0 during a
    /// sale.
    /// </summary>
    int sellingEntitlementCount;

    private void Start()
    {
        Messenger<Vector3, Entitlement>.AddListener("CollectionButtonreleased", OnCollectionButtonreleased);
        standPriceTag.text = "+0";
        premiumPriceTag.text = "+0";
        // Starts with an empty list, all slots showing background sprites and zero prices.
        CleanSellManagerBoard();
        Messenger.AddListener("OnRemoveEntitlementFromDetailView", HandleOnRemovedEntitlementFromDetailView);
        sellButton.isEnabled = false;
    }

    /// <summary>
    /// A release below y = -0.3 adds the pet, anywhere else removes it. A pet is added only while
    /// more than three pets are left unsold, so at least three stay; otherwise a warning shows.
    /// </summary>
    void OnCollectionButtonreleased(Vector3 pos, Entitlement ent)
    {
        // Counts only entitlements whose asset category is "Pets", which is the base for the
        // keep-three rule.
        Dictionary<string, Entitlement> _entitlementList = Singleton<CollectionCore>.Instance.GetAllEntitlements();
        List<Entitlement> listItem = new List<Entitlement>();
        foreach (Entitlement currentEntitlement in _entitlementList.Values)
        {
            AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(currentEntitlement.AssetName);
            if (assetInfo != null)
            {
                if (assetInfo.assetCategory.Equals("Pets"))
                {
                    listItem.Add(currentEntitlement);
                }
            }
        }
        // Example: owning 5 pets with 1 selected gives 4, so adding is allowed. With 2 selected it
        // gives 3, so a drop that would add one shows the warning, while a removal still passes.
        if (_entitlementList != null && (listItem.Count - sellingEntitlementList.Count > 3 || pos.y > -0.3f))
        {
            if (pos.y <= -0.3f)
            {
                // Dropping a pet already in the list, matched by Id, does nothing. A ninth pet is
                // ignored without a message.
                if (sellingEntitlementList.Count < 8 && !sellingEntitlementList.Exists(item => item.Id == ent.Id))
                {
                    sellingEntitlementList.Add(ent);
                    UpdateButtons();
                }
            }
            else
            {
                if (sellingEntitlementList.Exists(item => item.Id == ent.Id))
                {
                    sellingEntitlementList.Remove(ent);
                    UpdateButtons();
                }
            }
        }
        else
        {
            Singleton<AlertService>.Instance.ShowAlertBox("OK", "Warning!", "You cannot sell all the pets.", AlertSizeType.MID);
        }

    }

    /// <summary>
    /// Resets every slot to its background sprite and hides every card. It then fills one card per
    /// listed pet, up to the number of cards, and adds that pet's "standardValue" and
    /// "premiumValue" to the sums. Pets past the card count are neither shown nor priced. For
    /// example, two pets with standard values 50 and 30 show "+80".
    /// </summary>
    public void UpdateButtons()
    {
        foreach (UISprite uisprite in bgSprites)
        {
            uisprite.gameObject.SetActive(true);
        }
        foreach (PetInfoContainerScript petInfoContainerScript in aPetInfoContainerScripts)
        {
            petInfoContainerScript.gameObject.SetActive(false);
        }
        standardPrice = 0;
        premiumPrice = 0;
        for (int i = 0; i < sellingEntitlementList.Count; i++)
        {
            Entitlement entitlement = sellingEntitlementList[i];
            AssetInfo entitlementAssetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByEntitlementId(entitlement.Id);
            if (i < aPetInfoContainerScripts.Length)
            {
                // bgSprites needs at least as many entries as there are cards, because both use
                // the same index.
                bgSprites[i].gameObject.SetActive(false);
                aPetInfoContainerScripts[i].gameObject.SetActive(true);
                aPetInfoContainerScripts[i].SetPetInfo(entitlement);
				standardPrice += System.Convert.ToInt32(entitlementAssetInfo.asset.GetCustom("standardValue"));
				premiumPrice += System.Convert.ToInt32(entitlementAssetInfo.asset.GetCustom("premiumValue"));
            }
        }
        standPriceTag.text = "+" + standardPrice.ToString();
        premiumPriceTag.text = "+" + premiumPrice.ToString();
        // The broadcast is sent with -1 whether or not anything listens.
        Messenger<int>.Broadcast("CheckIfScrollViewPetIsSelectedInTeam", -1, MessengerMode.DONT_REQUIRE_LISTENER);
        if (sellingEntitlementList.Count > 0)
        {
            sellButton.isEnabled = true;
        }
        else
        {
            sellButton.isEnabled = false;
        }
    }

    public void SellButtonPressed()
    {
        if (sellingEntitlementList.Count > 0)
        {
            Dictionary<string, Entitlement> _entitlementList = Singleton<CollectionCore>.Instance.GetAllEntitlements();
            List<Entitlement> listItem = new List<Entitlement>();
            foreach (Entitlement currentEntitlement in _entitlementList.Values)
            {
                AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(currentEntitlement.AssetName);
                if (assetInfo != null)
                {
                    if (assetInfo.assetCategory.Equals("Pets"))
                    {
                        listItem.Add(currentEntitlement);
                    }
                }
            }
            // The board already keeps at least three pets unsold.
            if (_entitlementList != null && listItem.Count - sellingEntitlementList.Count >= 3)
            {
                string goldOrGem = string.Empty;
                string culPrice = string.Empty;
                // int.Parse accepts the leading plus sign, so "+80" reads as 80. Coin is chosen
                // when it is positive; otherwise Gem is chosen when the gem sum is positive. If
                // neither is positive, both strings stay empty.
                if (int.Parse(standPriceTag.text) > 0)
                {
                    goldOrGem = "Coin";
                    culPrice = standPriceTag.text;
                }
                else if (int.Parse(premiumPrice.ToString()) > 0)
                {
                    goldOrGem = "Gem";
                    culPrice = premiumPrice.ToString();
                }

                StoreConfirmController.ShowSellConfirmation(null, null, "Pets", sellingEntitlementList.Count.ToString(), null, "icon_coin", goldOrGem, culPrice, gameObject, "SellConfirmed");
            }
            else
            {
                Singleton<AlertService>.Instance.ShowAlertBox("OK", "Warning!", "You cannot sell all the pets.", AlertSizeType.MID);
            }
        }
    }

    void SellConfirmed()
    {
        // Example: 3 selected pets start the count at 2, so removal runs from the end of the list
        // toward index 0.
        sellingEntitlementCount = sellingEntitlementList.Count - 1;
        Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
        // The handler is subscribed before the first removal, so that removal's event is not
        // missed.
        Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement += OnRemovedEntitlement;
        SellEntitlements();
    }

    /// <summary>
    /// Removes the entitlement at sellingEntitlementCount after posting a "sell_pet" analytics
    /// event with its asset name. The callback given to RemoveEntitlement unsubscribes
    /// OnRemovedEntitlement and hides the spinner, which ends the chain when it runs.
    /// </summary>
    void SellEntitlements()
    {
        if (sellingEntitlementCount >= 0)
        {
            AssetInfo aAssetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByEntitlementId(sellingEntitlementList[sellingEntitlementCount].Id);
            Dictionary<string, string> eventInfo = new Dictionary<string, string>();
            eventInfo["asset"] = sellingEntitlementList[sellingEntitlementCount].AssetName;
            AnalyticsManager.Instance.PostEvent("sell_pet", eventInfo);

            Singleton<CollectionCore>.Instance.entitlementsHandler.RemoveEntitlement(sellingEntitlementList[sellingEntitlementCount], delegate(FENREREN.Core.FENRERENError error) {
                Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnRemovedEntitlement;
                Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
            });
        }
    }

    /// <summary>
    /// The currency credit and cleanup happen only after the last removal; a failed removal stops
    /// the chain.
    /// </summary>
    void OnRemovedEntitlement(Entitlement aEntitlement)
    {
        // Example: with 3 selected, the events at counts 2 and 1 step down and remove the next
        // entitlement, and the event at 0 finishes the sale.
        if (sellingEntitlementCount > 0)
        {
            sellingEntitlementCount--;
            SellEntitlements();
        }
        else
        {
            // The handler unsubscribes so that removals made elsewhere later do not restart this
            // chain.
            Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnRemovedEntitlement;
            if (premiumPrice > 0)
            {
                Singleton<CurrencyCore>.Instance.CreditCurrency("Gem", premiumPrice);
            }
            if (standardPrice > 0)
            {
                Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", standardPrice);
            }
            // The collection panel is looked up by name and reloaded only if it exists.
            GameObject aGameObject = GameObject.Find("CollectionScrollPanel");
            if(aGameObject != null)
            {
                aGameObject.GetComponent<CollectionTeamScrollPanelScript>().ReloadData();
            }
            CleanSellManagerBoard();
        }
    }

    /// <summary>
    /// Clears the selection, lets UpdateButtons zero the prices and disable the sell button, and
    /// hides the loading spinner.
    /// </summary>
    public void CleanSellManagerBoard()
    {
        sellingEntitlementList.Clear();
        UpdateButtons();
        Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
    }

    /// <summary>
    /// Drops selected entitlements whose Id is no longer a key among all entitlements, then
    /// redraws. Matches are collected first, because removing from a List while iterating it throws
    /// InvalidOperationException.
    /// </summary>
    void HandleOnRemovedEntitlementFromDetailView()
    {
        if (sellingEntitlementList.Count > 0)
        {
            Dictionary<string, Entitlement> _cachedEntitlements = Singleton<CollectionCore>.Instance.GetAllEntitlements();

            List<Entitlement> toDelete = new List<Entitlement>();
            foreach (Entitlement entInSelectedIcon in sellingEntitlementList)
            {
                if (!_cachedEntitlements.ContainsKey(entInSelectedIcon.Id))
                {
                    toDelete.Add(entInSelectedIcon);
                }
            }
            if (toDelete.Count > 0)
            {
                foreach (Entitlement ent in toDelete)
                {
                    sellingEntitlementList.Remove(ent);
                }
            }

            UpdateButtons();
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("OnRemoveEntitlementFromDetailView", HandleOnRemovedEntitlementFromDetailView);
        Messenger<Vector3, Entitlement>.RemoveListener("CollectionButtonreleased", OnCollectionButtonreleased);

        standPriceTag = null;
        premiumPriceTag = null;
        itemButtons = null;
        bgSprites = null;
        aPetInfoContainerScripts = null;
        // Frees loaded assets that nothing references any more.
        Resources.UnloadUnusedAssets();
    }
}
