using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FENREREN.InAppPurchase;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The store jobs from the program's start: a new player boots to the world map and taps the HUD's store
/// buttons, the store's offers and the confirmation (host/Scenes/StoreParts.cs), then the rules the jobs rest
/// on. A new profile has 1000 coins, 30 gems and 5 hearts; Gem trades 1 for 100 coins or 5 hearts; the
/// "google" store sells 10, 60 and 150 gems (the last with 2 health packs). Billing answers unpaid unless a
/// test turns it paid in its own code.
/// </summary>
public class StoreTests
{
    private static void Boot()
    {
        Player.Boot("store");
        Game.Wait(1);
    }

    /// <summary>Turns the device's billing and the server's receipt check paid (or back to unpaid).</summary>
    private static void Paid(bool paid)
    {
        GoogleIAB.StandInPaid = paid;
        using (WebClient client = new WebClient())
        {
            client.UploadString(StandInServer.Url + "standin/billing", "{\"paid\":" + (paid ? "true" : "false") + "}");
        }
    }

    private static void Tap(string name)
    {
        Assert.True(Game.Tap(name), "no " + name);
    }

    private static string Label(string path)
    {
        GameObject label = Game.Find(path);
        return label == null ? null : label.GetComponent<UILabel>().text;
    }

    private static int Balance(string name)
    {
        return CurrencyCore.Instance.balanceDict[name];
    }

    /// <summary>Every balance as the server has it now.</summary>
    private static Dictionary<string, int> Refreshed()
    {
        Dictionary<string, int> balances = null;
        Action<Dictionary<string, int>> keep = b => balances = b;
        CurrencyCore.Instance.OnRefreshAllBalances += keep;
        CurrencyCore.Instance.RefreshAllBalances(0);
        Assert.True(Game.WaitFor(() => balances != null, 10));
        CurrencyCore.Instance.OnRefreshAllBalances -= keep;
        return balances;
    }

    private static int HealthPacks()
    {
        return (int)CollectionCore.Instance.GetAssetInfoByName("HealthPack").GetPossessionCount();
    }

    /// <summary>The player's health packs as the server holds them.</summary>
    private static int ServerHealthPacks()
    {
        using (WebClient client = new WebClient())
        {
            Dictionary<string, object> ents = (Dictionary<string, object>)FENREREN.Lib.JsonUtil.JsonUtil.Deserialize(client.DownloadString(StandInServer.Url + "standin/state"))["ents"];
            return ((Dictionary<string, object>)ents[UserCore.Instance.mUser.Profiles.Current.Id]).Values.Count(e => (string)((Dictionary<string, object>)e)["assetName"] == "HealthPack");
        }
    }

    private static List<CellItemScript> Cells()
    {
        return ((CellItemScript[])UnityEngine.Object.FindObjectsOfType(typeof(CellItemScript))).Where(c => c.gameObject.activeInHierarchy).ToList();
    }

    /// <summary>Taps a HUD store button and waits for the tab's title and offers: "count sprite price" per offer.</summary>
    private static string[] OpenTab(string button, string title)
    {
        Tap(button);
        Assert.True(Game.WaitFor(() => Label("__GameStore/storeTypeLabel") == title && Cells().Count > 0, 10), title);
        return Cells().Select(c => c.toCountLabel.text + " " + c.toSymbol.spriteName + " " + c.fromLable.text).ToArray();
    }

    /// <summary>Taps the last offer's buy button, then OK on the confirmation.</summary>
    private static void Buy()
    {
        Tap("BuyButton");
        Tap("__StoreConfirmation/OkButton");
    }

    private static void CloseStore()
    {
        Tap("__GameStore/CloseButton");
        Assert.True(Game.WaitFor(() => Game.Find("__GameStore") == null, 5));
    }

    // ---- one test per job, from the program's start --------------------------------------------------------

    [Fact]
    public void HudButtonsOpenEachTabWithItsOwnOffers()
    {
        Boot();
        Assert.Equal(new[] { "x 100 icon_coin 1" }, OpenTab("AddCoinButton", "Coins"));
        CloseStore();
        Assert.Equal(new[] { "x 5 icon_heartPack 1" }, OpenTab("AddHeartButton", "Hearts"));
        CloseStore();
        Assert.Equal(new[] { "x 10 icon_gem 0.99", "x 60 icon_gem 0.99", "x 150 icon_gem 0.99" }, OpenTab("AddGemButton", "Gems"));
    }

    [Fact]
    public void GemPurchaseFailsUnpaidAndIsCreditedWhenPaid()
    {
        Boot();
        OpenTab("AddGemButton", "Gems");
        Buy();
        Assert.True(Game.WaitFor(() => Game.AlertShown, 10));
        Assert.Equal("Purchase error: The purchase failed.", Game.Alert);
        Tap("AlertView/OkButton");
        Game.Wait(1);
        Assert.Equal("30", Label("Panel/premiumLabel"));

        int packs = HealthPacks();
        try
        {
            Paid(true);
            Buy();
            Assert.True(Game.WaitFor(() => Label("Panel/premiumLabel") == "180", 15), Game.Alert);
        }
        finally
        {
            Paid(false);
        }
        Assert.True(Game.WaitFor(() => Game.Find("__StoreConfirmation") == null, 5));
        CollectionCore.Instance.RefreshEntitlements();
        Assert.True(Game.WaitFor(() => HealthPacks() == packs + 2, 10));
        Assert.False(Game.AlertShown);
    }

    [Fact]
    public void GemsTradeForCoinsAndForHearts()
    {
        Boot();
        int packs = HealthPacks();
        OpenTab("AddCoinButton", "Coins");
        Tap("BuyButton");
        Assert.Equal("Trade Gems for Coins ? ", Label("__StoreConfirmation/detailLabel"));
        Tap("__StoreConfirmation/OkButton");
        Assert.True(Game.WaitFor(() => Label("Panel/currencyLabel") == "1100" && Label("Panel/premiumLabel") == "29", 10));
        CloseStore();

        OpenTab("AddHeartButton", "Hearts");
        Buy();
        Assert.True(Game.WaitFor(() => Label("Panel/premiumLabel") == "28" && HealthPacks() == packs + 5, 10));
        Assert.Equal(10, Balance("Heart"));
        Assert.Equal(1100, Balance("Coin"));
    }

    [Fact]
    public void CheatStoreGivesAndSellsForCoins()
    {
        Boot();
        int packs = HealthPacks(), space = UserCustomData.Instance.petInventorySpace;
        Tap("GiveCoinsButton");
        Assert.True(Game.WaitFor(() => Label("Panel/currencyLabel") == "1005", 10));
        Assert.Equal("Success: +5 Standard", Game.Alert);
        Tap("GiveGemsButton");
        Assert.True(Game.WaitFor(() => Label("Panel/premiumLabel") == "35", 10));
        Tap("BuySpaceButton");
        Assert.True(Game.WaitFor(() => Game.Alert == "Success: +5 Limit", 10));
        Assert.Equal(space + 5, UserCustomData.Instance.petInventorySpace);
        Tap("BuyHealthPackButton");
        Assert.True(Game.WaitFor(() => Game.Alert == "Success: +1 HealthPack", 10));
        Assert.True(Game.WaitFor(() => HealthPacks() == packs + 1, 10));
        Assert.Equal(1005 - 100 - 10, Refreshed()["Coin"]);
    }

    // ---- the rules ----------------------------------------------------------------------------------------

    /// <summary>
    /// Health packs come with a heart trade only: a coin trade adds none, even when a refresh of every balance
    /// (Heart among them) lands while it is pending.
    /// </summary>
    [Fact]
    public void ACoinTradeAddsNoHealthPacksWhenAFullRefreshLandsFirst()
    {
        Boot();
        OpenTab("AddCoinButton", "Coins");
        Tap("BuyButton");
        GameObject confirm = Game.Find("__StoreConfirmation");
        int packs = ServerHealthPacks();
        bool ok = false;
        CurrencyCore.Instance.OnRefreshAllBalances += balances => { if (!ok) confirm.SendMessage("OkButtonPressed"); ok = true; };
        CurrencyCore.Instance.RefreshAllBalances(0);
        CurrencyCore.Instance.RefreshAllBalances(0);
        Assert.True(Game.WaitFor(() => confirm == null, 10));
        Game.Wait(3);
        Assert.Equal(packs, ServerHealthPacks());
        Dictionary<string, int> balances = Refreshed();
        Assert.Equal(new[] { 1100, 29 }, new[] { balances["Coin"], balances["Gem"] });
    }

    [Fact]
    public void TooFewGemsOffersTheGemsTab()
    {
        Boot();
        CurrencyCore.Instance.DebitCurrency("Gem", 30);
        Assert.True(Game.WaitFor(() => Label("Panel/premiumLabel") == "0", 10));
        OpenTab("AddCoinButton", "Coins");
        Buy();
        Assert.True(Game.WaitFor(() => Game.AlertShown, 10));
        Assert.Equal("Purchase error: You don't have enough gems.\nBuy more gems?", Game.Alert);
        Tap("AlertView/OkButton");
        Assert.True(Game.WaitFor(() => Label("__GameStore/storeTypeLabel") == "Gems", 10));
        Assert.Equal(1000, Balance("Coin"));
    }

    /// <summary>The SDK's purchase statuses as the game reads them: Fulfilled is delivered, Rejected and Failed are failures.</summary>
    [Fact]
    public void RedeemStatusesDecideDeliveredOrFailed()
    {
        Boot();
        IAPActionHandler handler = IAPCore.Instance.iapActionHandler;
        List<InAppPurchase> delivered = new List<InAppPurchase>(), failed = new List<InAppPurchase>();
        handler.OnRedeemed += delivered.Add;
        handler.OnRedeemedFailed += failed.Add;
        handler.RedeemPurchase("order-unpaid", "gem_pack_small", "receipt");
        Assert.True(Game.WaitFor(() => failed.Count == 1, 10));
        Assert.Equal(InAppPurchaseStatus.REJECTED, failed[0].Status);
        try
        {
            Paid(true);
            handler.RedeemPurchase("order-unknown", "no_such_pack", "receipt");
            Assert.True(Game.WaitFor(() => failed.Count == 2, 10));
            Assert.Equal(InAppPurchaseStatus.ERROR, failed[1].Status);
            handler.RedeemPurchase("order-paid", "gem_pack_small", "receipt");
            Assert.True(Game.WaitFor(() => delivered.Count == 1, 10));
            Assert.Equal(InAppPurchaseStatus.DELIVERED, delivered[0].Status);
        }
        finally
        {
            Paid(false);
        }
        Assert.Equal(40, Refreshed()["Gem"]);
        Assert.Equal(2, failed.Count);
    }

    /// <summary>
    /// Paid at the device but rejected by the server: the redeem is sent again after each rejection, twice,
    /// and the purchase-failed alert comes after the third answer; nothing is credited.
    /// </summary>
    [Fact]
    public void ARejectedRedeemIsRetriedTwiceBeforeTheAlert()
    {
        Boot();
        OpenTab("AddGemButton", "Gems");
        int rejected = 0, rejectedAtAlert = -1;
        IAPCore.Instance.iapActionHandler.OnRedeemedFailed += purchase => rejected++;
        GoogleIAB.StandInPaid = true;
        try
        {
            Buy();
            Assert.True(Game.WaitFor(() => (rejectedAtAlert = Game.AlertShown ? rejected : -1) >= 0, 15));
        }
        finally
        {
            GoogleIAB.StandInPaid = false;
        }
        Assert.Equal("Purchase error: The purchase failed.", Game.Alert);
        Assert.Equal(3, rejectedAtAlert);
        Game.Wait(1);
        Assert.Equal(3, rejected);
        Assert.Equal(30, Refreshed()["Gem"]);
    }

    [Fact]
    public void CheatStoreRefundsTheCoinsWhenThePackCannotBeAdded()
    {
        Boot();
        ConfigDataManager.Instance.LoadGlobalConfig(new Dictionary<string, object> { { "health_pack_name", "NoSuchPack" } });
        Tap("BuyHealthPackButton");
        Assert.True(Game.WaitFor(() => Game.AlertShown, 10));
        Assert.Equal("Failed: Could not purchase healh pack", Game.Alert);
        Game.Wait(1);
        Assert.Equal(1000, Refreshed()["Coin"]);
    }
}
