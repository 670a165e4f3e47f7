using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENREREN.Collections;
using Host;
using PF.Localization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Player;

/// <summary>
/// The world map, level pick, team, heal and the PVE sling battle with its results, from the program's start in
/// the host (a new player whose progress is at region 1: the tutorial level is the tutorials' part), then the
/// battle's rules through the game's own classes.
/// </summary>
public class PveTests
{
    static void Boot()
    {
        Player.Boot("pve");
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict.ContainsKey("Gem") && Team().Count == 3));
        UserCustomData.Instance.SetProgressionLevelDictionary(1, 1, true);
    }

    static List<Entitlement> Team()
    {
        return ((List<object>)UserCustomData.Instance.teamsList[0]).Select(id => CollectionCore.Instance.GetEntitlementById(id.ToString())).Where(e => e != null).ToList();
    }

    static Pet PetOf(Entitlement e)
    {
        return new Pet(CollectionCore.Instance.GetAssetInfoByName(e.AssetName), e);
    }

    /// <summary>The player's taps on the map: the PVE cube, region 1, the waypoint of sub-level sub; the preview opens.</summary>
    static GamePreviewController OpenLevel(int sub)
    {
        // The map is ready for taps once the camera has arrived and the cube's map prefab is downloaded.
        MainMenuMapCameraController map = GameObject.FindWithTag("MapCamera").GetComponent<MainMenuMapCameraController>();
        Assert.True(Game.WaitFor(() => !map.isCameraMovingToTarget && Game.Find("PVECube").GetComponent<LevelSelectionScript>().NextMapPrefab != null, 20));
        Assert.True(Game.Press("PVECube"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("Region1") != null && Game.Find("Region1").GetComponent<LevelSelectionScript>().NextMapPrefab.name == "Region1" && !map.isCameraMovingToTarget, 10), "no region");
        Assert.True(Game.Press("Region1"), Why());
        Assert.True(Game.WaitFor(() => Waypoint(sub) != "" && Game.Find("Stage" + sub + "/Button") != null && !map.isCameraMovingToTarget, 10), "no waypoint");
        Assert.True(Game.Press("Stage" + sub + "/Button"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("startButton") != null, 10), Why());
        return Game.Find("GamePreview_v2").GetComponent<GamePreviewController>();
    }

    /// <summary>The sprite of the waypoint of sub-level sub, once it is shown ("" before).</summary>
    static string Waypoint(int sub)
    {
        GameObject stage = Game.Find("Stage" + sub);
        return stage == null ? "" : stage.GetComponent<LevelCheckInMap>().stageWayPoint.spriteName;
    }

    static SlingGameManager StartBattle()
    {
        Assert.True(Game.Tap("startButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "BaseBattleSceneSling" && SlingGameManager.instance != null && SlingGameManager.instance.state == SlingGameState.PET_PICKER, 30), Why());
        return SlingGameManager.instance;
    }

    static string Label(string path)
    {
        return Game.Find(path).GetComponent<UILabel>().text;
    }

    [Fact]
    public void TheMapOpensARegionAndALevelsPreviewWithTheTeam()
    {
        Boot();
        Assert.Equal(CurrencyCore.Instance.balanceDict["Coin"].ToString(), Label("Panel/currencyLabel"));
        Assert.Equal(CurrencyCore.Instance.balanceDict["Gem"].ToString(), Label("Panel/premiumLabel"));
        Assert.Equal("Pet Limit: 20", Label("MainSceneController/capacityLabel"));

        GamePreviewController preview = OpenLevel(1);
        // Waypoints are revealed up to the progress: 1-1 is the current one, 1-2 stays hidden.
        Assert.Equal("UI_mapwaypointcurrent", Waypoint(1));
        Assert.Null(Game.Find("Stage2"));
        Assert.Equal("Stage 1-1", preview.stageLabel.text);
        Assert.Equal(3, preview.otherPetContainer.GetComponent<GamePreviewMyPetScript>().petInfoObj.Count(o => o.activeSelf));
        Assert.Equal(0, preview.aMyPetScrollPanel.selectedTeamIndex);
        Assert.Equal("Team 1", Label("PetScrollCell(Clone)/teamNameLabel"));

        // The HUD's home button closes the preview.
        Game.Find("Panel").SendMessage("HomeButtonPressed");
        Frames.Step();
        Assert.Null(Game.Find("GamePreview_v2"));
    }

    [Fact]
    public void AFaintedPetBlocksTheBattleUntilAHealthPackHealsIt()
    {
        Boot();
        Entitlement fainted = Team()[0];
        Pet pet = PetOf(fainted);
        pet.SetHealth(0);
        pet.SaveData();
        AssetInfo packs = CollectionCore.Instance.GetAssetInfoByName("HealthPack");
        CollectionCore.Instance.entitlementsHandler.AddEntitlement("HealthPack", new Dictionary<string, object>());
        Assert.True(Game.WaitFor(() => packs.GetPossessionCount() == 1));

        OpenLevel(1);
        Assert.True(Game.Tap("startButton"), Why());
        Assert.Contains(Language.Get("LOC_ALERT_DEAD_PET_TITLE"), Why());
        Assert.True(Game.Tap("OkButton"), Why());

        bool updated = false;
        CollectionCore.Instance.entitlementsHandler.OnUpdatedEntitlement += e => updated |= e == fainted;
        Assert.True(Game.Tap("HealButton1"), Why());
        Assert.True(Game.WaitFor(() => packs.GetPossessionCount() == 0 && updated));
        Assert.Equal(pet.maxHealth.ToString(), (string)fainted.GetCustom("currentHealth", null));
        Entitlement saved = null;
        fainted.Refresh(true, (e, error) => saved = e);
        Assert.True(Game.WaitFor(() => saved != null));
        Assert.Equal(pet.maxHealth.ToString(), (string)saved.GetCustom("currentHealth", null));

        // Now the battle starts. Back from the background it shows the pause view; the back key and the pause button
        // pause it too, and quitting goes back to the map, where the region built again opens the preview as before.
        SlingGameManager battle = StartBattle();
        Frames.Pause(true);
        Frames.Pause(false);
        Assert.True(Game.WaitFor(() => battle.isPaused() && Game.Find("ResumeButton") != null, 5), Why());
        Assert.True(Game.Tap("ResumeButton"), Why());
        Assert.False(battle.isPaused());
        Game.Key(KeyCode.Escape);
        Assert.True(battle.isPaused());
        Assert.True(Game.Tap("ResumeButton"), Why());
        Assert.True(Game.Tap("pauseButton"), Why());
        Assert.True(battle.isPaused());
        Assert.True(Game.Tap("QuitButton"), Why());
        Assert.True(Game.Tap("OkButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "MainScene" && Game.OnWorldMap, 20));
        OpenLevel(1);
    }

    [Fact]
    public void WinningALevelPaysItsRewardsAndTheNextLevelOpens()
    {
        Boot();
        int coins = CurrencyCore.Instance.balanceDict["Coin"], gems = CurrencyCore.Instance.balanceDict["Gem"];
        AssetInfo packs = CollectionCore.Instance.GetAssetInfoByName("HealthPack");
        int pets = CollectionCore.Instance.GetAllEntitlements().Count;
        OpenLevel(1);
        SlingGameManager battle = StartBattle();
        // Weak enemies that don't strike back in time, and this level's prize set to 2 hearts and a gem as well as its coins.
        foreach (Pet enemy in LevelInfoContainerScript.Instance.enemyPetList) enemy.currentHealth = 1;
        LevelInfoContainerScript.Instance.pool.attackSpeed = 0.01f;
        battle.battleResult.rewardHeart = 2;
        battle.battleResult.rewardPremiumCurrency = 1;
        int eaten = 0;
        battle.OnFeedEaten += feed => eaten++;

        Play(battle, () => battle.state == SlingGameState.SHOOTING && battle.GetActivePetObj().activeSelf);
        // Launch speed: LaunchSpeed · F · |F| · pullPower, F = the pull clamped to maxPullDist (2.5).
        Vector2 velocity = Sling(battle);
        float expected = battle.GetActivePet().LaunchSpeed * 2.5f * 1.2f * 2.5f / Mathf.Sqrt(2);
        Assert.Equal(expected, velocity.x, 1);
        Assert.Equal(expected, velocity.y, 1);
        Play(battle, () => battle.state == SlingGameState.ENDED);
        Assert.True(eaten > 0, "nothing eaten");
        Assert.True(Game.WaitFor(() => CollectionCore.Instance.GetAllEntitlements().Count == pets + 3 && CurrencyCore.Instance.balanceDict["Gem"] == gems + 1, 30),
            pets + " " + CollectionCore.Instance.GetAllEntitlements().Count + " " + gems + " " + CurrencyCore.Instance.balanceDict["Gem"] + "\n" + Game.Labels());

        Assert.Equal(Language.Get("LOC_RESULT_WIN"), Label("titleLabel"));
        // Three living pets: three stars, coins 100 + 100 · 2 · star_bonus (1.0), the reward pet, two packs.
        Assert.Equal(coins + 300, CurrencyCore.Instance.balanceDict["Coin"]);
        Assert.Equal(2, packs.GetPossessionCount());
        Assert.NotNull(Game.Find("coinRewardContainer"));
        Assert.True(Game.WaitFor(() => Label("coinRewardLabel") == "x300", 10), Label("coinRewardLabel"));
        Assert.Equal(3, Convert.ToInt32(UserCustomData.Instance.ratingsDictionary["level_1_1"]));

        // Next level: the map comes back with region 1 open and 1-2 as the current waypoint, which opens its preview.
        Assert.True(Game.Tap("NextLevelButton"), Why());
        Assert.True(Game.WaitFor(() => Waypoint(2) == "UI_mapwaypointcurrent" && !GameObject.FindWithTag("MapCamera").GetComponent<MainMenuMapCameraController>().isCameraMovingToTarget, 30), Why());
        Assert.Equal("UI_mapwaypointdone", Waypoint(1));
        Assert.Null(LORVINOR.Services.BundleManager.Instance.LoadResourceFromBundle<GameObject>("field_1", "field_1"));
        Assert.True(Game.Press("Stage2/Button"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("startButton") != null, 30), Why());
        Assert.Equal("Stage 1-2", Game.Find("GamePreview_v2").GetComponent<GamePreviewController>().stageLabel.text);
        Assert.Equal(2, UserCustomData.Instance.GetSubProgressLevel());
    }

    [Fact]
    public void AfterAWinTheSameLevelReopensItsPreviewOnTheMap()
    {
        Boot();
        OpenLevel(1);
        SlingGameManager battle = StartBattle();
        foreach (Pet enemy in LevelInfoContainerScript.Instance.enemyPetList) enemy.currentHealth = 1;
        LevelInfoContainerScript.Instance.pool.attackSpeed = 0.01f;
        Play(battle, () => battle.state == SlingGameState.ENDED);
        Assert.True(Game.Tap("SameLevelButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "MainScene" && Game.Find("startButton") != null, 30), Why());
        Assert.Equal("Stage 1-1", Game.Find("GamePreview_v2").GetComponent<GamePreviewController>().stageLabel.text);
    }

    [Fact]
    public void LosingPaysTheLostCoinsAndAGemContinuesWithAHealedTeam()
    {
        Boot();
        foreach (Entitlement e in Team())
        {
            Pet pet = PetOf(e);
            pet.SetHealth(1);
            pet.SaveData();
        }
        int coins = CurrencyCore.Instance.balanceDict["Coin"], gems = CurrencyCore.Instance.balanceDict["Gem"];
        OpenLevel(1);
        SlingGameManager battle = StartBattle();
        // Sudden death from the first round (each round past the limit adds 10 % damage), against quick enemies.
        battle.roundLimit = 0;
        LevelInfoContainerScript.Instance.pool.attackSpeed = 50f;
        Play(battle, () => battle.state == SlingGameState.ENDED);
        Assert.True(Language.Get("LOC_RESULT_LOSE") == Label("titleLabel"), Game.Labels());
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict["Coin"] >= coins + 10), Why());

        Assert.True(Game.Tap("SameLevelButton"), Why());
        Assert.True(Game.Tap("RetryYesButton"), Why());
        Assert.True(Game.WaitFor(() => battle.state == SlingGameState.PET_PICKER && battle.currentRound == 1, 30), Why());
        Assert.Null(Game.Find("titleLabel"));
        foreach (Entitlement e in Team()) Assert.Equal(PetOf(e).maxHealth.ToString(), (string)e.GetCustom("currentHealth", null));
        // The continued battle plays for the level's own coins, and sudden death starts again from +10 %.
        Assert.Equal(100, battle.battleResult.rewardStandardCurrency);
        Play(battle, () => battle.state == SlingGameState.SHOOTING);
        Assert.Equal(0.1f, battle.CurrentSuddenDeathBonus, 3);
        CurrencyCore.Instance.RefreshAllBalances(0);
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict["Gem"] == gems - 1), Why());
    }

    static SlingGameManager Manager()
    {
        Frames.Reset();
        SlingGameManager manager = new GameObject("SlingGameManager").AddComponent<SlingGameManager>();
        manager.enabled = false;
        return manager;
    }

    [Fact]
    public void TheEnemyAttacksOncePerSlingWithinItsPowerRange()
    {
        Manager();
        AIBot bot = new AIBot();
        bot.SetUpAIBot(8, 12, 35, 70, 3, 1f, 0f);
        bot.ScheduleNextAttack();
        List<int> attacks = new List<int>();
        while (bot.HasAttackScheduled() && Time.time < 60)
        {
            if (bot.GetNextAttack() <= Time.time)
            {
                attacks.Add(bot.GetAttackPower());
                bot.ScheduleNextAttack();
            }
            Frames.Step();
        }
        // Three slings in a 30 s round: three attacks, 10 s apart, each of 8..11.
        Assert.Equal(3, attacks.Count);
        Assert.InRange(Time.time, 29.9f, 30.5f);
        Assert.All(attacks, a => Assert.InRange(a, 8, 11));
    }

    [Fact]
    public void DamageFollowsAffinityAndTheShieldAbsorbsFirst()
    {
        Pet fire = new Pet { affinity = Affinity.Fire }, water = new Pet { affinity = Affinity.Water }, earth = new Pet { affinity = Affinity.Earth };
        BattlePet attacker = new BattlePet(fire, null), target = new BattlePet(water, null);
        // Fire against water is strong: ×1.5, truncated; water against fire is weak: ×0.75, a 1 stays 1.
        Assert.Equal(15, attacker.GetPetAttack(Affinity.Water, 10));
        Assert.Equal(7, new BattlePet(water, null).GetPetAttack(Affinity.Fire, 10));
        Assert.Equal(1, new BattlePet(water, null).GetPetAttack(Affinity.Fire, 1));
        Assert.Equal(10, attacker.GetPetAttack(Affinity.Earth, 10));
        Assert.Equal(AffinityResult.Neutral, AffinityUtils.Compare(Affinity.Fire, Affinity.Earth));

        // The shield (at most half the max health) takes the hit first, the rest comes off health.
        target.CurrentDef = 100;
        Assert.Equal(60, target.CurrentDef);
        target.OnHit(attacker, 50);
        Assert.Equal(0, target.CurrentDef);
        Assert.Equal(120 - 15, target.CurrentHealth);
        BattlePet stone = new BattlePet(earth, null);
        stone.CurrentDef = 20;
        stone.OnHit(attacker, 8);
        Assert.Equal(12, stone.CurrentDef);
        Assert.Equal(120, stone.CurrentHealth);
        stone.OnHit(attacker, 500);
        Assert.True(stone.IsDead());
    }
}
