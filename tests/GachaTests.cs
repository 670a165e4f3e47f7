using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENREREN.Collections;
using FENREREN.Gachas;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The gacha screen from the program's start, driven by a player's taps: a new player boots to the world map and
/// presses the gacha building; then the rules the screen rests on (which machines show and in what order, what an
/// item prize turns into).
/// </summary>
public class GachaTests
{
    /// <summary>
    /// A new player on the world map, the camera at rest, past the gacha screen's tutorial unless asked; then the
    /// gacha screen with its machine cards.
    /// </summary>
    private static void OpenGachaScreen(Action beforeOpening = null, bool tutorialDone = true)
    {
        Player.Boot("gacha");
        if (tutorialDone) CustomPlayerPrefs.SetTutorial("tutorial_Gacha", 2);
        Assert.True(Game.WaitFor(() => !Game.Find("MapCamera").GetComponent<MainMenuMapCameraController>().isCameraMovingToTarget, 10));
        if (beforeOpening != null) beforeOpening();
        Assert.True(Game.Press("GachaBuilding"));
        Assert.True(Game.WaitFor(() => Cards().Count > 0), Game.Alert);
    }

    /// <summary>The scripts of type T on active objects, left to right (a placeholder would take on any component asked of it).</summary>
    private static List<T> Shown<T>() where T : Component
    {
        return ((T[])UnityEngine.Object.FindObjectsOfType(typeof(T))).Where(c => c.gameObject.activeInHierarchy).OrderBy(c => c.transform.localPosition.x).ToList();
    }

    private static List<GachaScrollCellItemContainerScript> Cards()
    {
        return Shown<GachaScrollCellItemContainerScript>();
    }

    private static List<string> CardNames()
    {
        return Cards().Select(c => c.nameLabel.text).ToList();
    }

    /// <summary>Taps the machine card that shows name: its detail opens.</summary>
    private static void TapCard(string name)
    {
        GameObject card = Cards().First(c => c.nameLabel.text == name).gameObject;
        card.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        Frames.Step();
        Assert.True(Game.WaitFor(() => Game.Find("aGachaDetailScript") != null, 5));
    }

    private static GachaAnimationScript Reveal()
    {
        return (GachaAnimationScript)UnityEngine.Object.FindObjectOfType(typeof(GachaAnimationScript));
    }

    /// <summary>Taps Play and waits for the reveal to show its prize; returns the prize's entitlement (the one not in owned).</summary>
    private static Entitlement Play(ICollection<string> owned)
    {
        Assert.True(Game.Tap("PlayButton"));
        Assert.True(Game.WaitFor(() => Game.AlertShown || Reveal() != null && Reveal().nameLabel.text != ""), "no reveal");
        Assert.Null(Game.Alert);
        return CollectionCore.Instance.GetAllEntitlements().Values.Single(e => !owned.Contains(e.Id));
    }

    /// <summary>Taps the egg (the info panel and the close button come up), then the close button (the reveal ends).</summary>
    private static void CloseReveal()
    {
        GachaAnimationScript reveal = Reveal();
        Assert.True(Game.Tap("EggButton"));
        Assert.True(Game.WaitFor(() => reveal.closeButtonContainer.activeInHierarchy, 5));
        Assert.True(Game.Tap(Game.PathOf(reveal.closeButtonContainer) + "/CloseButton"));
        Assert.True(Game.WaitFor(() => Reveal() == null, 5));
    }

    private static List<string> OwnedIds()
    {
        return CollectionCore.Instance.GetAllEntitlements().Keys.ToList();
    }

    private static int Balance(string currency)
    {
        return CurrencyCore.Instance.balanceDict[currency];
    }

    private static string Hud(string label)
    {
        return Game.Find("Panel/" + label).GetComponent<UILabel>().text;
    }

    private static Asset AssetOf(Entitlement entitlement)
    {
        return CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName).asset;
    }

    [Fact]
    public void BrowseListsTheEnabledMachinesByOrderWithTheirPrice()
    {
        OpenGachaScreen();

        // The tutorial machine (the last by order) stays hidden outside the tutorial.
        Assert.Equal(new[] { "Standard", "Premium" }, CardNames());
        Assert.Equal(new[] { "1", "5" }, Cards().Select(c => c.priceLabel.text));
        Assert.Equal(new[] { "icon_gem", "icon_gem" }, Cards().Select(c => c.priceIcon.spriteName));
        Assert.Equal(new[] { false, true }, Cards().Select(c => c.leftArrow.activeSelf));
        Assert.Equal(new[] { true, false }, Cards().Select(c => c.rightArrow.activeSelf));
        // The first of the two cards (the host's tap NAME#N) opens its detail; the HUD's home (once the scene's fade-in is over) goes back to the map.
        Assert.True(Game.Tap("GachaScrollCell(Clone)#1"));
        Assert.True(Game.WaitFor(() => Game.Find("aGachaDetailScript/titleLabel") != null && Game.Find("aGachaDetailScript/titleLabel").GetComponent<UILabel>().text == "Standard", 5));
        Game.Wait(1);
        Assert.True(Game.Tap("HomeButton"));
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "MainScene" && Game.OnWorldMap, 20), Player.Why());
    }

    [Fact]
    public void DetailShowsOnePagePerPrize()
    {
        OpenGachaScreen();
        TapCard("Premium");

        List<GachaDetailPetCellScript> pages = Shown<GachaDetailPetCellScript>();
        Assert.Equal("Premium", Game.Find("aGachaDetailScript/titleLabel").GetComponent<UILabel>().text);
        // FoxLevel1, PigLevel1, GemPack, TurtleLevel1, DragonLevel1: one page each, whatever bucket names them.
        Assert.Equal(5, pages.Count);
        GachaDetailPetCellScript fox = pages.Single(p => p.item1Name.text == "Fox");
        Assert.Equal("icon_fireSymbol", fox.item1AffinityIcon.spriteName);
        Assert.Equal("pet_collectionatlas1", fox.item1Icon.atlas.name);
        Assert.Equal("fox1", fox.item1Icon.spriteName);
        Assert.Equal(new[] { "Fox" }, pages.Where(p => p.newLable.gameObject.activeSelf).Select(p => p.item1Name.text));
        // An item is a pack: its icon and the count it gives, no affinity.
        GachaDetailPetCellScript gems = pages.Single(p => p.item1Icon.spriteName == "icon_gemPack");
        Assert.Equal("3", gems.item1Name.text);
        Assert.False(gems.item1AffinityIcon.gameObject.activeSelf);
    }

    [Fact]
    public void PlayChargesThePriceAndRevealsThePrize()
    {
        OpenGachaScreen();
        TapCard("Premium");
        Assert.Equal("30", Hud("premiumLabel"));
        List<string> owned = OwnedIds();
        bool saved = false;
        UserCore.Instance.OnUpdateProfileDone += error => saved = error == null;

        Entitlement prize = Play(owned);

        Asset asset = AssetOf(prize);
        Assert.True(Game.WaitFor(() => saved, 5));
        GachaAnimationScript reveal = Reveal();
        Assert.Equal("PremiumGachaAnimationv2(Clone)", reveal.name);
        Assert.Equal(asset.GetCustom("displayTitle").ToString(), reveal.nameLabel.text);
        string[] rarities = { "Common", "Uncommon", "Rare", "Super rare" };
        Assert.Equal(rarities[int.Parse(asset.GetCustom("rarity").ToString()) - 1], reveal.rarityTitle.text);
        if (asset.GetCustom("category").Equals("Pets"))
        {
            Assert.Equal(asset.GetCustom("attack").ToString(), reveal.attackCounter.text);
            Assert.Equal(asset.GetCustom("maxHealth").ToString(), reveal.HealthCounter.text);
        }
        Assert.True(Game.WaitFor(() => Balance("Gem") == (asset.Name == "GemPack" ? 28 : 25)));
        Assert.Equal(Balance("Gem").ToString(), Hud("premiumLabel"));
        CloseReveal();

        // Too few gems for the next play: the game's alert, and nothing is played.
        CurrencyCore.Instance.DebitCurrency("Gem", Balance("Gem") - 4);
        Assert.True(Game.WaitFor(() => Balance("Gem") == 4));
        owned = OwnedIds();
        Assert.True(Game.Tap("PlayButton"));
        Game.Wait(1);
        Assert.Equal("Error: You don't have enough gems", Game.Alert);
        Assert.Null(Reveal());
        CollectionCore.Instance.RefreshEntitlements();
        Game.Wait(1);
        Assert.Equal(owned.OrderBy(id => id), OwnedIds().OrderBy(id => id));
    }

    [Fact]
    public void AnItemPrizeTurnsIntoCurrency()
    {
        OpenGachaScreen();
        TapCard("Standard");

        // The standard machine gives an item (coins, gems or a health pack) in about four plays of ten.
        for (int play = 0; play < 25; play++)
        {
            int coins = Balance("Coin"), gems = Balance("Gem"), hearts = Balance("Heart");
            List<string> owned = OwnedIds();
            Entitlement prize = Play(owned);
            Asset asset = AssetOf(prize);
            if (!asset.GetCustom("category").Equals("Items"))
            {
                CloseReveal();
                continue;
            }
            int coin = Convert.ToInt32(asset.GetCustom("coin_count")), gem = Convert.ToInt32(asset.GetCustom("gem_count")), health = Convert.ToInt32(asset.GetCustom("health_count"));
            Assert.True(Game.WaitFor(() => Balance("Coin") == coins + coin && Balance("Gem") == gems - 1 + gem && Balance("Heart") == hearts + health),
                asset.Name + ": " + Balance("Coin") + " " + Balance("Gem") + " " + Balance("Heart"));
            Assert.Equal((coin + gem + health).ToString(), Reveal().currentyAmountLabel.text);
            Assert.Equal(Balance("Coin").ToString(), Hud("currencyLabel"));
            Assert.Equal(Balance("Gem").ToString(), Hud("premiumLabel"));
            CloseReveal();
            return;
        }
        Assert.Fail("no item in 25 plays");
    }

    [Fact]
    public void AfterTheMapTutorialTheGachaTutorialRevealsTheBirdAndThePreviewTutorialLeadsToTheBattleTutorial()
    {
        // The shipped tutorial data: the map's tutorial ends as the player presses the gacha building, whose screen
        // then shows its own tutorial.
        OpenGachaScreen(() => Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") != null, 10)), false);

        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_MapTutorial"));
        Assert.Equal(new[] { "Tutorial" }, CardNames());
        TapCard("Tutorial");
        List<string> owned = OwnedIds();
        Assert.True(Game.Tap("PlayButton"));
        Assert.True(Game.WaitFor(() => Reveal() != null && Reveal().nameLabel.text != ""));

        Assert.Equal("Bird", Reveal().nameLabel.text);
        Assert.Equal("10", Reveal().attackCounter.text);
        Assert.Equal("100", Reveal().HealthCounter.text);
        Game.Wait(1);
        Assert.Equal(30, Balance("Gem"));
        Assert.Equal(owned, OwnedIds());
        // The reveal turned the tutorial's page; its last page ends the tutorial with the preview of level 0-1,
        // which shows its own tutorial; the start button ends that one and starts the battle tutorial.
        Assert.True(Game.Tap("Page2/NextButton"));
        Assert.True(Game.WaitFor(() => Game.Find("GamePreview_v2") != null, 5));
        Assert.Equal("Stage 0-1", Game.Find("GamePreview_v2/stageLabel").GetComponent<UILabel>().text);
        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_Gacha"));
        Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") != null && Game.Find("startButton") != null, 10), Game.Show());
        Assert.True(Game.Tap("startButton"));
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "TutorialBattleScene", 30), Game.Alert);
        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_GamePreview_v2"));
    }

    [Fact]
    public void MachinesShowWhenEnabledAndNotExpiredInTheirOrder()
    {
        string[] added = { "Summer", "Event", "Expired", "Closed" };
        Func<string, bool, int, string, Gacha> machine = (name, enable, order, endTime) =>
        {
            Dictionary<string, object> custom = new Dictionary<string, object> { { "order", order }, { "isEvent", endTime == null ? "false" : "true" } };
            if (endTime != null) custom["endTime"] = endTime;
            return Gacha.CreateGacha(new Dictionary<string, object> { { "_id", new Dictionary<string, object> { { "$oid", "gch_" + name } } },
                { "name", name }, { "enable", enable }, { "productIds", new List<object> { "prd_standard" } }, { "custom", custom },
                { "buckets", new List<object> { new Dictionary<string, object> { { "criteria", "assetName == \"FoxLevel1\"" }, { "weight", 1 } } } } });
        };
        try
        {
            OpenGachaScreen(() =>
            {
                GachasManager.Instance.GachaStoreByName["Summer"] = machine("Summer", true, 5, null);
                GachasManager.Instance.GachaStoreByName["Event"] = machine("Event", true, 0, DateTime.Now.AddDays(1).ToString("s"));
                GachasManager.Instance.GachaStoreByName["Expired"] = machine("Expired", true, 3, DateTime.Now.AddDays(-1).ToString("s"));
                GachasManager.Instance.GachaStoreByName["Closed"] = machine("Closed", false, 4, null);
            });

            Assert.Equal(new[] { "Event", "Standard", "Premium", "Summer" }, CardNames());
            Assert.Equal(new[] { true, false, false, false }, Cards().Select(c => c.endTimeLabel.gameObject.activeSelf));
        }
        finally
        {
            foreach (string name in added) GachasManager.Instance.GachaStoreByName.Remove(name);
        }
    }

    [Fact]
    public void AHealthPackPrizeCreditsHeartsAndAddsHealthPacksThenTheNextPrizeShowsAlone()
    {
        OpenGachaScreen();
        Entitlement pack = null;
        CollectionCore.Instance.entitlementsHandler.OnAddedEntitlement += e => pack = e;
        CollectionCore.Instance.entitlementsHandler.AddEntitlement("HealthPack", new Dictionary<string, object>());
        Assert.True(Game.WaitFor(() => pack != null));
        Entitlement bird = CollectionCore.Instance.GetAllEntitlements().Values.First(e => e.AssetName == "BirdLevel1");
        int hearts = Balance("Heart"), coins = Balance("Coin"), gems = Balance("Gem");
        List<string> owned = OwnedIds();
        Dictionary<string, int> refreshed = null;
        CurrencyCore.Instance.OnRefreshAllBalances += balances => refreshed = balances;

        GachaAnimationScript reveal = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("StandardGachaAnimationv2"))).GetComponent<GachaAnimationScript>();
        reveal.DownloadGachaItems(new List<Entitlement> { pack, bird }, Gacha.GetCachedByName("Standard"), "0", "0");

        // health_count 1: one heart, and one more health pack entitlement (config health_pack_name).
        Assert.True(Game.WaitFor(() => refreshed != null && OwnedIds().Count == owned.Count + 1));
        Assert.Equal("Health Pack", reveal.nameLabel.text);
        Assert.Equal("1", reveal.currentyAmountLabel.text);
        Assert.Equal(hearts + 1, Balance("Heart"));
        Assert.Equal(new[] { coins, gems }, new[] { Balance("Coin"), Balance("Gem") });
        Assert.Equal("HealthPack", CollectionCore.Instance.GetEntitlementById(OwnedIds().Except(owned).Single()).AssetName);

        // The pet after the item: its affinity and stats show, with its own crystal only.
        Assert.True(Game.Tap("EggButton"));
        Assert.True(Game.WaitFor(() => reveal.closeButtonContainer.activeInHierarchy, 5));
        Assert.True(Game.Tap(Game.PathOf(reveal.closeButtonContainer) + "/CloseButton"));
        Assert.True(Game.WaitFor(() => reveal.nameLabel.text == "Bird", 5));
        Frames.Step();
        Assert.True(reveal.affinitySprite.gameObject.activeInHierarchy);
        Assert.True(reveal.attackCounter.gameObject.activeInHierarchy);
        Assert.Equal("icon_windSymbol", reveal.affinitySprite.spriteName);
        Assert.Equal(new[] { "Crystal1(Clone)" }, reveal.eggCristalObject.transform.Cast<Transform>().Select(t => t.name));
        Assert.True(Game.Tap(Game.PathOf(reveal.closeButtonContainer) + "/CloseButton"));
        Assert.True(Game.WaitFor(() => Reveal() == null, 5));
    }
}
