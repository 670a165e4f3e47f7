/*
 * Drives the collection scene end to end through UI helpers. Each test boots a new player with
 * Boot, which can grant extra assets and waits until each grant shows up in the entitlement count,
 * then usually enters the scene through Open. Tests then tap tabs, open detail views and drag
 * cells, and assert on label texts, entitlement lists, currency balances and the teams list.
 * Helpers read live scene objects (Cells, SpaceCell, Member) or client singletons (Team, Id,
 * Balance), while Saved fetches the server's copy of the profile's custom data to check
 * persistence. Saved relies on the static profile field that Boot writes, so Boot must run first
 * in each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FENREREN.Collections;
using FENREREN.Lib.JsonUtil;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The collection and team jobs from the program's start: a new player boots to the world map, taps the collection
/// building, and taps and drags in the Collections scene (host/Scenes/Collections.cs) against the stand-in server.
/// A new profile owns BirdLevel1, PigLevel1 and FrogLevel1 (team 1), 1000 coins and 30 gems.
/// </summary>
public class CollectionTests
{
    /// <summary>Boots a new player, gives them the extra assets (as a gacha would) and opens the collection.</summary>
    private static string profile;

    /// <summary>
    /// Boot runs first so the granted pets exist before the scene builds its grid. The 2-second
    /// wait comes before the building press, and the half-second wait after the scroll panel
    /// appears gives the grid a moment before tests query cells.
    /// </summary>
    private static void Open(params string[] assets)
    {
        Boot(assets);
        Game.Wait(2);
        Assert.True(Game.Press("CollectionBuilding"));
        Assert.True(Game.WaitFor(() => Game.Find("CollectionScrollPanel") != null, 20));
        Game.Wait(0.5f);
    }

    private static void Boot(params string[] assets)
    {
        Player.Boot("collection");
        // Kept statically so Saved can pick this profile out of the server's state; a later Boot
        // overwrites it.
        profile = UserCore.Instance.mUser.Profiles.Current.Id;
        foreach (string asset in assets)
        {
            // The count is taken before each grant and the wait needs it to grow, so grants are
            // applied one at a time. With three identical assets the loop still waits for each of
            // the three, and a grant that never lands within 10 seconds fails the test.
            int count = CollectionCore.Instance.GetAllEntitlements().Count;
            CollectionCore.Instance.entitlementsHandler.AddEntitlement(asset, new Dictionary<string, object>());
            Assert.True(Game.WaitFor(() => CollectionCore.Instance.GetAllEntitlements().Count > count, 10));
        }
    }

    /// <summary>
    /// The failure message names the missing object. TapTab waits one more second on top of Tap's
    /// own second, so the new tab's grid has time to appear.
    /// </summary>
    private static void Tap(string name) { Assert.True(Game.Tap(name), "no " + name); Game.Wait(1); }

    private static void TapTab(string tab) { Tap(tab); Game.Wait(1); }

    /// <summary>The grid's pet cells showing title (catalogue or owned pets), in grid order.</summary>
    private static List<GameObject> Cells(string title = null)
    {
        // Matches grid clones by name and drops the extra-space cell, so counts are pets only.
        // With a title, only cells whose bound pet has that displayTitle are kept. Order is
        // whatever ActiveObjects returns, which the tests treat as grid order.
        return Game.ActiveObjects().Where(g => g.name == "CollectionButton(Clone)" && !g.GetComponent<CollectionCellButtonScript>().isExtraSpaceButton
            && (title == null || Title(g) == title)).ToList();
    }

    private static string Title(GameObject cell)
    {
        // Reads the display title of the pet bound to the cell, e.g. "Bird" for the BirdLevel1
        // cells in these tests.
        return cell.GetComponentInChildren<PetInfoContainerScript>().aPet.displayTitle;
    }

    private static GameObject SpaceCell()
    {
        // Single fails the test if there is no space cell or more than one.
        return Game.ActiveObjects().Single(g => g.name == "CollectionButton(Clone)" && g.GetComponent<CollectionCellButtonScript>().isExtraSpaceButton);
    }

    private static void OpenDetail(string title, int index = 0)
    {
        // SendMessage("OnClick") calls the cell's handler directly instead of tapping the screen.
        // The view counts as open once closeButton exists; if it doesn't appear, the current alert
        // text is the failure message.
        Cells(title)[index].SendMessage("OnClick");
        Assert.True(Game.WaitFor(() => Game.Find("closeButton") != null, 10), Game.Alert ?? "no detail view");
    }

    /// <summary>The pet faints (as in a lost battle); the grid is built again on the sell tab.</summary>
    private static void Faint(string title)
    {
        OpenDetail(title);
        // After KillPet the pet's detail shows 0 hp, as
        // DetailsShowStatsRegenerationAndFusionAndZoom asserts. Closing and switching tab makes
        // the cells show that state.
        Game.Find("CollectionDetailView").GetComponent<CollectionDetailController>().KillPet();
        Tap("closeButton");
        TapTab("SellTab");
    }

    /// <summary>
    /// Buttons are picked by their position among the AutoConfigButton objects in ActiveObjects, so
    /// team 1 is the second one found. ElementAt throws if fewer exist.
    /// </summary>
    private static void AutoFill(int team) { Game.ActiveObjects().Where(g => g.name == "AutoConfigButton").ElementAt(team).SendMessage("OnClick"); Game.Wait(1); }

    private static string Label(string path)
    {
        GameObject label = Game.Find(path);
        // Fails with the path in the message instead of throwing a null reference on the next
        // line.
        Assert.True(label != null, "no " + path);
        return label.GetComponent<UILabel>().text;
    }

    /// <summary>
    /// True unless Game.Disabled reports the found object as disabled.
    /// </summary>
    private static bool Enabled(string button) { return !Game.Disabled(Game.Find(button)); }

    /// <summary>A long press on a cell dragged to a point of the 960x640 screen (the host's drag NAME X,Y).</summary>
    private static void Drag(GameObject cell, Vector2 screen)
    {
        Game.Drag(cell, screen);
        // The half-second pause lets the drop take effect before the next assertion or drag.
        Game.Wait(0.5f);
    }

    /// <summary>On the sell board (below y 224 on the screen).</summary>
    private static readonly Vector2 SellBoard = new Vector2(480f, 100f);

    /// <summary>Member slot (0-2) of the team page on screen.</summary>
    private static Vector2 Slot(int slot) { return new Vector2(330f + 150f * slot, 470f); }

    /// <summary>The member button of the team page on screen that holds asset.</summary>
    private static GameObject Member(string asset)
    {
        // Empty slots have a null entitlement and are skipped before AssetName is read. When
        // several pages hold the same asset, ordering by the absolute x position takes the button
        // closest to world x 0.
        return Game.ActiveObjects().Where(g => g.name == "MemberButton" && g.transform.parent.GetComponent<TeamMemeberSelectionControl>().aEntitlement != null
            && g.transform.parent.GetComponent<TeamMemeberSelectionControl>().aEntitlement.AssetName == asset).OrderBy(g => Math.Abs(g.transform.position.x)).First();
    }

    /// <summary>
    /// Each team is a List&lt;object&gt; of slot ids turned into strings; an empty slot reads "yet"
    /// in these tests.
    /// </summary>
    private static List<string> Team(int team) { return ((List<object>)UserCustomData.Instance.teamsList[team]).Select(o => o.ToString()).ToList(); }

    private static string Id(string asset, int index = 0)
    {
        // Takes the index-th entitlement of that asset in the dictionary's Values order, so with
        // three BirdLevel1 pets Id("BirdLevel1", 2) is the third. It throws if there are fewer.
        return CollectionCore.Instance.GetAllEntitlements().Values.Where(e => e.AssetName == asset).ElementAt(index).Id;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a currency that isn't in the balance
    /// dictionary.
    /// </summary>
    private static int Balance(string currency) { return CurrencyCore.Instance.balanceDict[currency]; }

    /// <summary>The profile's custom data as the server keeps it.</summary>
    private static Dictionary<string, object> Saved()
    {
        // Downloads and parses the whole server state on every call, so polling Saved inside
        // WaitFor reads fresh data each time. The path is profiles, then this profile's id, then
        // custom; a cast fails if any level has another shape.
        Dictionary<string, object> state = JsonUtil.Deserialize(new WebClient().DownloadString(StandInServer.Url + "standin/state"));
        Dictionary<string, object> entry = (Dictionary<string, object>)((Dictionary<string, object>)state["profiles"])[profile];
        return (Dictionary<string, object>)entry["custom"];
    }

    private static string LanguageOf(string key) { return PF.Localization.Language.Get(key); }

    /// <summary>
    /// Built the way Game.Alert reports alerts, title then ": " then detail, so assertions compare
    /// localized text whatever the language.
    /// </summary>
    private static string NotFullTeam { get { return LanguageOf("LOC_ALERT_GO_TO_COLLECTION") + ": " + LanguageOf("LOC_ALERT_NOT_FULL_TEAM_DETAIL"); } }

    [Fact]
    public void OpeningShowsTheCatalogueWithNeverOwnedPetsDarkAndTheCountAgainstTheSpace()
    {
        Open();
        // A new profile owns 3 pets against 20 spaces.
        Assert.Equal("3", Label("entitlementCounterLabel"));
        Assert.Equal("/20", Label("entitlementTotalLabel"));
        Assert.Equal(3, Cells().Count);
        Tap("StatFilterButton");
        // Filter_ALL lists the whole catalogue of 8 pets, owned or not, and pets never owned get a
        // black icon.
        Tap("Filter_ALL");
        Assert.Equal(8, Cells().Count);
        Assert.Equal(Color.black, Cells("Dragon")[0].GetComponentInChildren<PetInfoContainerScript>().petIcon.color);
        Assert.NotEqual(Color.black, Cells("Bird")[0].GetComponentInChildren<PetInfoContainerScript>().petIcon.color);
    }

    [Fact]
    public void FilterAndOrderSortTheGridAndAreKeptForTheNextVisit()
    {
        Open("FoxLevel1", "TurtleLevel1");
        Tap("AffinityFilterButton");
        // With Fox and Turtle added, the water filter shows Turtle then Frog.
        Tap("Filter_WATER");
        Assert.Equal(new[] { "Turtle", "Frog" }, Cells().Select(Title));
        Tap("StatFilterButton");
        Tap("Filter_ATK");
        Tap("OrderButton");
        Tap("AffinityFilterButton");
        // The attack stat with the order switched to ascending, across any affinity, lists all
        // five owned pets in this order.
        Tap("Filter_ANY");
        Assert.Equal(new[] { "Pig", "Frog", "Bird", "Turtle", "Fox" }, Cells().Select(Title));
        Tap("HomeButton");
        Assert.True(Game.WaitFor(() => Game.OnWorldMap && Game.Find("CollectionScrollPanel") == null, 20));
        // Leaving stores both choices in PlayerPrefs, and reopening reads them back, as the toggle
        // label shows.
        Assert.Equal((int)TOGGLETYPE.ATK, PlayerPrefs.GetInt("collectionToggle"));
        Assert.Equal((int)ORDERTYPE.ASCENDING, PlayerPrefs.GetInt("CollectionOrder"));
        Game.Wait(2);
        Assert.True(Game.Press("CollectionBuilding"));
        Assert.True(Game.WaitFor(() => Game.Find("CollectionScrollPanel") != null, 20));
        Assert.Equal(LanguageOf("LOC_COLLECTION_FILTER_ATTACK"), Label("toggleLabel"));
    }

    [Fact]
    public void TeamAndSellTabsShowTheOwnedPetsTeamMarksAndTheSpaceCell()
    {
        Open("FoxLevel1");
        TapTab("SellTab");
        // Four owned pets are counted, and the space cell is there as well.
        Assert.Equal(4, Cells().Count);
        Assert.NotNull(SpaceCell());
        // Bird is in team 1 on a new profile, so it is marked; the granted Fox is in no team.
        Assert.True(Cells("Bird")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
        Assert.False(Cells("Fox")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
        TapTab("TeamTab");
        Assert.Equal(4, Cells().Count);
        // Frog, a member of the team in view, has its selection indicator on.
        Assert.True(Cells("Frog")[0].GetComponent<CollectionCellButtonReactionHandler>().selectedIndicator01.gameObject.activeSelf);
    }

    [Fact]
    public void DetailsShowStatsRegenerationAndFusionAndZoom()
    {
        Open("BirdLevel1");
        TapTab("TeamTab");
        // Two Birds are owned, and the first cell's Bird is fainted and then opened.
        Faint("Bird");
        OpenDetail("Bird");
        Assert.Equal("0", Label("hpValue"));
        Assert.Equal("/100", Label("hpValueMax"));
        Assert.Equal("10", Label("atkValue"));
        Assert.Equal("Bird", Label("nameLabel"));
        Assert.Equal("1", Label("levleLabel"));
        Assert.Equal("Common", Label("rarityLabel"));
        Assert.Equal("A quick little bird.", Label("petDescription"));
        Assert.Equal("50", Label("sellLabel"));
        Assert.True(Game.WaitFor(() => Game.Find("timeLeftLabel") != null, 5), "no countdown");
        // Regeneration time is shown as hours and minutes ending in ")", e.g. "1h 45m)".
        Assert.Matches(@"^1h 4\dm\)$", Label("timeLeftLabel"));
        CollectionDetailController detail = Game.Find("CollectionDetailView").GetComponent<CollectionDetailController>();
        // The fusion panel shows two bird1 ingredients, an x mark in the third slot and bird2 as
        // the outcome, black because BirdLevel2 has never been owned.
        Assert.Equal(new[] { "bird1", "bird1", "ui_xsymbol" }, new[] { detail.ingredientIcon1, detail.ingredientIcon2, detail.ingredientIcon3 }.Select(s => s.spriteName));
        Assert.Equal("bird2", detail.outcomeIcon.spriteName);
        Assert.Equal(Color.black, detail.outcomeIcon.color);
        Assert.True(Enabled("fuseButton"));
        Tap("petZoomButton");
        // Zoom scales the pet pivot to 2.5 on each axis; the back button returns it to one.
        Assert.Equal(new Vector3(2.5f, 2.5f, 2.5f), detail.currentPetPivot.transform.localScale);
        Assert.True(Game.WaitFor(() => Game.Find("petZoomBackButton") != null, 5));
        Tap("petZoomBackButton");
        Assert.True(Game.WaitFor(() => detail.currentPetPivot.transform.localScale == Vector3.one, 5));
    }

    [Fact]
    public void HealUsesAHealthPackOrOpensTheHeartStore()
    {
        Open();
        TapTab("TeamTab");
        OpenDetail("Bird");
        // A healthy pet can't be healed.
        Assert.False(Enabled("healButton"));
        Tap("closeButton");
        Faint("Bird");
        OpenDetail("Bird");
        Tap("healButton");
        // With no health pack, heal opens the store.
        Assert.True(Game.WaitFor(() => Game.Find("__GameStore") != null, 10));
        // A health pack bought meanwhile: the next tap uses it.
        CollectionCore.Instance.entitlementsHandler.AddEntitlement("HealthPack", new Dictionary<string, object>());
        Assert.True(Game.WaitFor(() => CollectionCore.Instance.GetAssetInfoByName("HealthPack").GetPossessionCount() == 1, 10));
        Tap("healButton");
        // Heal only counts as done when hp reads 100 and the regeneration timer object is gone.
        Assert.True(Game.WaitFor(() => Label("hpValue") == "100" && Game.Find("TimerObject") == null, 10));
        Assert.Equal(0, CollectionCore.Instance.GetAssetInfoByName("HealthPack").GetPossessionCount());
        // The full health is also written to the entitlement's custom data, as the string "100".
        Assert.Equal("100", CollectionCore.Instance.GetEntitlementById(Id("BirdLevel1")).GetCustom("currentHealth"));
    }

    [Fact]
    public void FusionConsumesTheIngredientsShowsTheResultAndUpdatesTheTeam()
    {
        Open("BirdLevel1", "BirdLevel1", "BirdLevel1");
        // The team-1 Bird's id is read before fusing so the test can check that this entitlement
        // is consumed.
        string teamBird = Team(0)[0];
        OpenDetail("Bird");
        Tap("fuseButton");
        Assert.True(Game.WaitFor(() => Game.Find("FusionAnimation(Clone)/nameLabel") != null && Label("FusionAnimation(Clone)/nameLabel") == "Big Bird", 10), Game.Alert);
        Assert.Equal("160", Label("FusionAnimation(Clone)/healthValue"));
        // Fusion charges 100 coins (1000 to 900) and consumes the team Bird.
        Assert.True(Game.WaitFor(() => CollectionCore.Instance.GetEntitlementById(teamBird) == null && Balance("Coin") == 900, 10));
        // Four Birds went in and two BirdLevel1 remain beside one BirdLevel2, so two were
        // consumed.
        Assert.Equal(new[] { "BirdLevel1", "BirdLevel1", "BirdLevel2", "FrogLevel1", "PigLevel1" }, CollectionCore.Instance.GetAllEntitlements().Values.Select(e => e.AssetName).OrderBy(n => n));
        // Team 1's slot now holds the new BirdLevel2 instead of the consumed Bird.
        Assert.Equal(Id("BirdLevel2"), Team(0)[0]);
        Tap("FusionCloseButton");
        Assert.True(Game.WaitFor(() => Game.Find("FusionAnimation(Clone)") == null && Cells("Bird").Count > 0, 10));
        // Too few coins for the formula: the server refuses and the fusion alert shows.
        CurrencyCore.Instance.DebitCurrency("Coin", 850);
        // 900 minus 850 leaves 50 coins, below the 100 the first fusion cost.
        Assert.True(Game.WaitFor(() => Balance("Coin") == 50, 10));
        OpenDetail("Bird");
        Tap("fuseButton");
        Assert.True(Game.WaitFor(() => Game.Alert == LanguageOf("LOC_ALERT_ERROR_FUSION_TITLE") + ": " + LanguageOf("LOC_ALERT_ERROR_FUSION_DETAIL"), 10), Game.Alert);
        // The refused fusion removes nothing, so five entitlements remain.
        Assert.Equal(5, CollectionCore.Instance.GetAllEntitlements().Count);
        // After the refusal the loading spinner must be off and no fusion animation left, so the
        // scene stays usable.
        Assert.True(Game.WaitFor(() => !LoadingSpinner.Instance.loadingCamera.activeSelf && Game.Find("FusionAnimation(Clone)") == null, 5), Game.Labels());
    }

    [Fact]
    public void ThePetsViewCanBeLeftWhenItsModelCannotLoad()
    {
        Open("FoxLevel1", "TurtleLevel1");
        // The CDN can't be reached: the model's download fails, and the close and back buttons come back.
        LORVINOR.Base.AppConfig.Instance.SetCDNUrl(0, "http://127.0.0.1:1/cdn");
        OpenDetail("Fox");
        // Escape acts as the back button.
        Game.Key(KeyCode.Escape);
        Assert.True(Game.WaitFor(() => Game.Find("CollectionDetailView") == null, 5), "the back button left the view open");
        // No bundle data for the model: the alert shows and the view can still be closed.
        AssetBundleDataHandler.Instance.assetBundleDataDict.Remove("turtlelevel1");
        OpenDetail("Turtle");
        Assert.Equal(LanguageOf("LOC_ALERT_ERROR_TITLE") + ": " + LanguageOf("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"), Game.Alert);
        Tap("closeButton");
        Assert.Null(Game.Find("CollectionDetailView"));
    }

    [Fact]
    public void SellingOnePetCreditsItsValueButNeverATeamPetOrBelowFourPets()
    {
        Open("FoxLevel1", "TurtleLevel1");
        TapTab("SellTab");
        OpenDetail("Bird");
        // Bird is in team 1, so selling is disabled and Game.Tap reports that the tap did nothing.
        Assert.False(Enabled("sellButton"));
        Assert.False(Game.Tap("sellButton"));
        Tap("closeButton");
        OpenDetail("Turtle");
        Assert.True(Enabled("sellButton"));
        Tap("sellButton");
        Assert.Contains("1 Turtle for 50 Coins", Label("__StoreConfirmation/detailLabel"));
        Tap("OkButton");
        // One Turtle sells for 50 coins and 2 gems: 1000 to 1050 and 30 to 32.
        Assert.True(Game.WaitFor(() => Balance("Coin") == 1050 && Balance("Gem") == 32, 10));
        Assert.Equal(4, CollectionCore.Instance.GetAllEntitlements().Count);
        Assert.Null(Game.Find("CollectionDetailView"));
        // The counter drops from 5 to 4 after the sale.
        Assert.Equal("4", Label("entitlementCounterLabel"));
        OpenDetail("Fox");
        Tap("sellButton");
        Tap("OkButton");
        // Selling Fox brings coins from 1050 to 1100, leaving three pets.
        Assert.True(Game.WaitFor(() => Balance("Coin") == 1100, 10));
        // Three pets left: none is sold, even one out of the teams.
        UserCustomData.Instance.UpdateTeamsList(0, 0, "yet");
        OpenDetail("Bird");
        Assert.False(Enabled("sellButton"));
        // Taking Bird out of its team doesn't enable selling at three pets, and the teams list
        // keeps three teams of three slots.
        Assert.Equal(new[] { 3, 3, 3 }, UserCustomData.Instance.teamsList.Select(t => ((List<object>)t).Count));
    }

    [Fact]
    public void TheSellBoardSellsSeveralPetsAndKeepsAtLeastThree()
    {
        Open("FoxLevel1", "TurtleLevel1");
        // The Bird taken out of its team (team pets stay off the board).
        UserCustomData.Instance.UpdateTeamsList(0, 0, "yet");
        TapTab("SellTab");
        // Bird out of team 1 leaves five owned pets, and Fox and Turtle go on the board.
        Drag(Cells("Fox")[0], SellBoard);
        Drag(Cells("Turtle")[0], SellBoard);
        // The tags total the board: 2 × 50 coins and 2 × 1 gem.
        Assert.Equal("+100", Label("standPriceTag"));
        Assert.Equal("+2", Label("premiumPriceTag"));
        Assert.True(Enabled("sellButton"));
        // A fourth pet from the grid: three would not stay.
        Drag(Cells("Bird")[0], SellBoard);
        // Five owned with two on the board would leave two if Bird joined, so the board stays at
        // two.
        Assert.Equal(2, Game.Find("SellManagementBoard(Clone)").GetComponent<SellManagerBoardScript>().sellingEntitlementList.Count);
        // At the limit a pet still comes off the board, and goes back on.
        Drag(Game.Find("Item1"), new Vector2(480f, 320f));
        // One pet taken off leaves +50 coins.
        Assert.Equal("+50", Label("standPriceTag"));
        Drag(Cells("Turtle")[0], SellBoard);
        Tap("sellButton");
        Tap("OkButton");
        // Fox and Turtle sold: 1000 + 100 = 1100 coins and 30 + 2 = 32 gems.
        Assert.True(Game.WaitFor(() => Balance("Coin") == 1100 && Balance("Gem") == 32, 10));
        Assert.Equal(new[] { "BirdLevel1", "FrogLevel1", "PigLevel1" }, CollectionCore.Instance.GetAllEntitlements().Values.Select(e => e.AssetName).OrderBy(n => n));
        // The board empties after the sale, and the grid shows the three pets left.
        Assert.Equal("+0", Label("standPriceTag"));
        Assert.Equal(3, Cells().Count);
    }

    [Fact]
    public void TheBoardHoldsAtMostEightPets()
    {
        // Twelve pets are owned, so eight on the board still leaves four; only the board's limit
        // stops the ninth drag.
        Open(Enumerable.Repeat("FoxLevel1", 9).ToArray());
        TapTab("SellTab");
        for (int i = 0; i < 9; i++) Drag(Cells("Fox")[i], SellBoard);
        SellManagerBoardScript board = Game.Find("SellManagementBoard(Clone)").GetComponent<SellManagerBoardScript>();
        Assert.Equal(8, board.sellingEntitlementList.Count);
        // Eight Foxes at 50 coins each give +400.
        Assert.Equal("+400", Label("standPriceTag"));
    }

    [Fact]
    public void MoreSpaceCostsGemsOrAsksForThem()
    {
        Open();
        TapTab("TeamTab");
        SpaceCell().SendMessage("OnClick");
        Game.Wait(1);
        // The offer is 5 spaces for 50 gems, and a new profile has only 30.
        Assert.Contains("5 spaces for 50 gems", Label("__StoreConfirmation/detailLabel"));
        Tap("OkButton");
        Assert.True(Game.WaitFor(() => Game.Alert == LanguageOf("LOC_ALERT_ERROR_TITLE") + ": " + LanguageOf("LOC_ALERT_ERROR_GACHA_NEED_GEMS"), 10), Game.Alert);
        Tap("OkButton");
        // The failed purchase left no handler behind: the next balance change gives no space.
        CurrencyCore.Instance.CreditCurrency("Gem", 100);
        // 30 + 100 = 130 gems; the extra second gives a pending purchase time to act, but space
        // stays at 20.
        Assert.True(Game.WaitFor(() => Balance("Gem") == 130, 10));
        Game.Wait(1);
        Assert.Equal(20, UserCustomData.Instance.petInventorySpace);
        SpaceCell().SendMessage("OnClick");
        Game.Wait(1);
        Tap("OkButton");
        // The second purchase goes through: 20 + 5 = 25 spaces and 130 − 50 = 80 gems.
        Assert.True(Game.WaitFor(() => UserCustomData.Instance.petInventorySpace == 25, 10));
        Assert.Equal(80, Balance("Gem"));
        Assert.True(Game.WaitFor(() => Label("entitlementTotalLabel") == "/25", 5));
        // The new space also reaches the server's copy of the custom data.
        Assert.True(Game.WaitFor(() => Convert.ToInt32(Saved()["petInventorySpace"]) == 25, 10));
    }

    [Fact]
    public void TheTeamEditorShowsThreeTeamsAndPagesBetweenThem()
    {
        Open();
        TapTab("TeamTab");
        string labels = Game.Labels();
        // Team cells are named with the localized team title followed by the team number, starting
        // at 1.
        Assert.Contains("TeamCell(Clone)/teamNameLabel: " + LanguageOf("LOC_TEAM_TITLE") + "1", labels);
        Assert.Contains("TeamCell(Clone)/Members/team1Selection/petName: Bird", labels);
        Assert.Contains("TeamCell(Clone)/teamNameLabel: " + LanguageOf("LOC_TEAM_TITLE") + "3", labels);
        CollectionTeamScrollPanelScript grid = Game.Find("CollectionScrollPanel").GetComponent<CollectionTeamScrollPanelScript>();
        Tap("rightButton");
        Assert.True(Game.WaitFor(() => grid.currentlyShowingTeamIndex == 1, 5));
        // On team 2's page Bird isn't marked, since it is only in team 1.
        Assert.False(Cells("Bird")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
        Tap("rightButton");
        Assert.True(Game.WaitFor(() => grid.currentlyShowingTeamIndex == 2, 5));
        // The third team is the last page, so the right button is gone.
        Assert.Null(Game.Find("rightButton"));
        Tap("leftButton");
        Tap("leftButton");
        Assert.True(Game.WaitFor(() => grid.currentlyShowingTeamIndex == 0, 5));
        Assert.True(Cells("Bird")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
    }

    [Fact]
    public void DragsPutSwapAndTakeOutTeamPets()
    {
        Open("FoxLevel1");
        TapTab("TeamTab");
        Tap("rightButton");
        // Team 2 (index 1) is paged in, and a drop writes the slot into the teams list at once.
        Drag(Cells("Fox")[0], Slot(0));
        Assert.Equal(new[] { Id("FoxLevel1"), "yet", "yet" }, Team(1));
        Assert.True(Cells("Fox")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
        Drag(Cells("Bird")[0], Slot(2));
        Assert.Equal(new[] { Id("FoxLevel1"), "yet", Id("BirdLevel1") }, Team(1));
        // The Bird dropped on the Fox's slot: the two slots swap.
        Drag(Member("BirdLevel1"), Slot(0));
        Assert.Equal(new[] { Id("BirdLevel1"), "yet", Id("FoxLevel1") }, Team(1));
        // Dragged out of the team onto the board area above the slots: the slot empties.
        Drag(Member("FoxLevel1"), new Vector2(480f, 352f));
        Assert.Equal(new[] { Id("BirdLevel1"), "yet", "yet" }, Team(1));
        Assert.False(Cells("Fox")[0].GetComponent<CollectionCellButtonReactionHandler>().isThePetInTeam);
    }

    [Fact]
    public void PetsDraggedIntoAnEmptyTeamAreItsMembersAtTheNextStart()
    {
        Open("FoxLevel1");
        TapTab("TeamTab");
        Tap("rightButton");
        string[] pets = { "Fox", "Bird", "Pig" };
        // Fox, Bird and Pig are dropped into slots 0, 1 and 2 of the empty team 2.
        for (int slot = 0; slot < 3; slot++) Drag(Cells(pets[slot])[0], Slot(slot));
        List<string> team = new[] { "FoxLevel1", "BirdLevel1", "PigLevel1" }.Select(asset => Id(asset)).ToList();
        Tap("HomeButton");
        Assert.True(Game.WaitFor(() => Game.OnWorldMap && Game.Find("CollectionScrollPanel") == null, 20), Game.Alert);
        // Quitting and starting again with the same persistent data path and server shows that
        // team 2 was saved.
        Frames.Quit();
        Player.Start(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"), StandInServer.Url);
        Assert.True(Game.Boot(), Player.Why());
        Assert.Equal(team, Team(1));
    }

    [Fact]
    public void AutoFillPicksThreeHealthyPetsOrAlerts()
    {
        Open("FoxLevel1");
        TapTab("TeamTab");
        // Fox is fainted before auto-filling team 2.
        Faint("Fox");
        TapTab("TeamTab");
        Tap("rightButton");
        AutoFill(1);
        // Auto-fill skips the fainted Fox and takes the other three; order isn't checked.
        Assert.Equal(new[] { Id("BirdLevel1"), Id("FrogLevel1"), Id("PigLevel1") }.OrderBy(i => i), Team(1).OrderBy(i => i));
        // Two healthy pets are not enough.
        Faint("Bird");
        TapTab("TeamTab");
        // With Bird fainted too, only Frog and Pig are healthy, so filling team 1 alerts.
        AutoFill(0);
        Assert.Equal(LanguageOf("LOC_ALERT_ERROR_TITLE") + ": " + LanguageOf("LOC_ALERT_NOT_ENOUGH_PET"), Game.Alert);
    }

    [Fact]
    public void LeavingSavesFullOrEmptyTeamsOnlyAndAlertsOtherwise()
    {
        Open("FoxLevel1");
        TapTab("TeamTab");
        Tap("rightButton");
        Drag(Cells("Fox")[0], Slot(0));
        Tap("HomeButton");
        // Team 2 holds only Fox, so leaving is refused and the scene stays open.
        Assert.Equal(NotFullTeam, Game.Alert);
        Assert.NotNull(Game.Find("CollectionScrollPanel"));
        Tap("OkButton");
        AutoFill(1);
        List<string> second = Team(1);
        Tap("HomeButton");
        Assert.True(Game.WaitFor(() => Game.OnWorldMap && Game.Find("CollectionScrollPanel") == null, 20), Game.Alert);
        List<object> saved = (List<object>)Saved()["teamsList"];
        Assert.Equal(second, ((List<object>)saved[1]).Select(o => o.ToString()));
        // Team 3 was never touched and is saved as three empty slots.
        Assert.Equal(new[] { "yet", "yet", "yet" }, ((List<object>)saved[2]).Select(o => o.ToString()));
    }

    [Fact]
    public void TheExitCheckNeedsOneFullTeamAndCopesWithANewTeam()
    {
        Open();
        CollectionTeamListSaveScript exit = Game.Find("CollectionSceneController").GetComponent<CollectionTeamListSaveScript>();
        List<string> first = Team(0);
        // Emptying all of team 1 leaves no full team, so the exit check alerts.
        for (int slot = 0; slot < 3; slot++) UserCustomData.Instance.UpdateTeamsList(0, slot, "yet");
        exit.OnExitCollection();
        Assert.Equal(NotFullTeam, Game.Alert);
        Tap("OkButton");
        // A fourth team, beyond the three of the snapshot.
        exit.HardCopyOriginalTeam();
        for (int slot = 0; slot < 3; slot++)
        {
            UserCustomData.Instance.UpdateTeamsList(0, slot, first[slot]);
            UserCustomData.Instance.UpdateTeamsList(3, slot, first[slot]);
        }
        exit.OnExitCollection();
        Assert.True(Game.WaitFor(() => Game.OnWorldMap && Game.Find("CollectionScrollPanel") == null, 20), Game.Alert);
        Assert.Equal(4, ((List<object>)Saved()["teamsList"]).Count);
    }

    [Fact]
    public void ADeadTeamMemberBecomesAnEmptySlotThatTheExitCheckRefuses()
    {
        Open("FoxLevel1");
        // Team 2 gets Fox plus two ids that match no owned entitlement.
        UserCustomData.Instance.UpdateTeamsList(1, 0, Id("FoxLevel1"));
        UserCustomData.Instance.UpdateTeamsList(1, 1, "sold-elsewhere-1");
        UserCustomData.Instance.UpdateTeamsList(1, 2, "sold-elsewhere-2");
        TapTab("TeamTab");
        // Opening the team tab turns the unknown ids into empty slots, leaving a part team that
        // blocks leaving.
        Assert.Equal(new[] { Id("FoxLevel1"), "yet", "yet" }, Team(1));
        Tap("HomeButton");
        Assert.Equal(NotFullTeam, Game.Alert);
    }

    [Fact]
    public void QuittingFillsPartTeamsWithOwnedPetsAndSavesThem()
    {
        Open("FoxLevel1");
        TapTab("TeamTab");
        Tap("rightButton");
        Drag(Cells("Fox")[0], Slot(0));
        string fox = Id("FoxLevel1");
        // Quitting with team 2 holding only Fox makes the client fill and save it, so the server
        // is polled below.
        Frames.Quit();
        List<object> saved = null;
        // This polls up to 100 times, 100 ms apart (about 10 seconds), until team 2 on the server
        // has no empty slot.
        for (int i = 0; i < 100 && (saved == null || ((List<object>)saved[1]).Contains("yet")); i++)
        {
            System.Threading.Thread.Sleep(100);
            saved = (List<object>)Saved()["teamsList"];
        }
        List<string> second = ((List<object>)saved[1]).Select(o => o.ToString()).ToList();
        Assert.Equal(fox, second[0]);
        // Fox keeps slot 0, and the two filled slots hold other pets, so all three ids differ.
        Assert.Equal(3, second.Distinct().Count());
        Assert.DoesNotContain("yet", second);
        Assert.Equal(new[] { "yet", "yet", "yet" }, ((List<object>)saved[2]).Select(o => o.ToString()));
    }

    [Fact]
    public void BeforeABattleOnlyCompleteTeamsAreOfferedAndThePageChoosesOne()
    {
        // Only Boot runs, without opening the collection, and the battle is reached from the world
        // map.
        Boot("FoxLevel1");
        // Teams saved earlier: full, part, full.
        UserCustomData.Instance.UpdateTeamsList(1, 0, Id("FoxLevel1"));
        // Team 2 is left part-filled, with only slot 0 set, while team 3 is full.
        foreach (int slot in new[] { 0, 1, 2 }) UserCustomData.Instance.UpdateTeamsList(2, slot, Id(new[] { "FoxLevel1", "PigLevel1", "FrogLevel1" }[slot]));
        UserCustomData.Instance.SetProgressionLevelDictionary(1, 1, true);
        MainMenuMapCameraController map = GameObject.FindWithTag("MapCamera").GetComponent<MainMenuMapCameraController>();
        // Presses wait until the map camera stops moving and the next map prefab is set.
        Assert.True(Game.WaitFor(() => !map.isCameraMovingToTarget && Game.Find("PVECube").GetComponent<LevelSelectionScript>().NextMapPrefab != null, 20));
        Assert.True(Game.Press("PVECube"));
        Assert.True(Game.WaitFor(() => Game.Find("Region1") != null && Game.Find("Region1").GetComponent<LevelSelectionScript>().NextMapPrefab.name == "Region1" && !map.isCameraMovingToTarget, 10));
        Assert.True(Game.Press("Region1"));
        Assert.True(Game.WaitFor(() => Game.Find("Stage1/Button") != null && !map.isCameraMovingToTarget, 10));
        Assert.True(Game.Press("Stage1/Button"));
        Assert.True(Game.WaitFor(() => Game.Find("startButton") != null, 10), Game.Alert);
        MyPetScrollPanel teams = Game.Find("GamePreview_v2").GetComponent<GamePreviewController>().aMyPetScrollPanel;
        // Only the two full teams, 1 and 3, are offered as cells.
        Assert.Equal(2, Game.ActiveObjects().Count(g => g.GetComponents<PetScrollCellScript>().Length > 0));
        Assert.Equal(0, teams.selectedTeamIndex);
        Tap("rightButton");
        // One step right jumps from team index 0 to 2, past the part team.
        Assert.True(Game.WaitFor(() => teams.selectedTeamIndex == 2, 5));
    }
}
