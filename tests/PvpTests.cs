using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using PF.Localization;
using Xunit;
using static Player;

/// <summary>
/// PVP from the program's start in the host: the match (Photon stand-in: nobody else comes, so the game falls back to a
/// bot from the CDN bot data) and the battle against the bot with its results; then the rating and streak rules.
/// </summary>
public class PvpTests
{
    static void Boot()
    {
        Player.Boot("pvp");
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict.ContainsKey("PVP_Token") && ((List<object>)UserCustomData.Instance.teamsList[0]).Count == 3));
    }

    static string Label(string path)
    {
        return Game.Find(path).GetComponent<UILabel>().text;
    }

    /// <summary>The player's taps: the PVP building on the map, then Join once the PVP record is read.</summary>
    static MatchmakingController Join()
    {
        Assert.True(Game.WaitFor(() => Game.Find("MapButtons") != null, 20));
        Assert.True(Game.Press("PVPBuilding"));
        Assert.True(Game.WaitFor(() => Game.Find("playerRating") != null && Label("playerRating") != "", 30), Why());
        Assert.True(Game.Tap("joinButton"));
        return Game.Find("MatchakingController").GetComponent<MatchmakingController>();
    }

    /// <summary>Writes the player's PVP record to the cloud data store through the game's BaaSManager.</summary>
    static void SaveRecord(int rating, int wins, int losses, int streak)
    {
        bool saved = false;
        BaaSManager.Instance.OnUpdatePVPData += d => saved = true;
        BaaSManager.Instance.UpdatePVPData(UserCore.Instance.mUser.UserId, new PVPStats { rating = rating, wins = wins, losses = losses, winStreak = streak });
        Assert.True(Game.WaitFor(() => saved, 10));
    }

    /// <summary>The player's PVP record as the cloud data store holds it.</summary>
    static Dictionary<string, object> Record()
    {
        Dictionary<string, object> found = null;
        Action<Dictionary<string, object>> read = d => found = d.Values.Cast<Dictionary<string, object>>().Single();
        BaaSManager.Instance.OnGetPVPData += read;
        BaaSManager.Instance.GetPVPData(UserCore.Instance.mUser.UserId);
        Assert.True(Game.WaitFor(() => found != null, 10));
        BaaSManager.Instance.OnGetPVPData -= read;
        return found;
    }

    /// <summary>Join, then the game's timeout (matchmaking_timeout, 30 s) passes with nobody else in the room: a bot.</summary>
    static SlingGameManager BotBattle()
    {
        Join();
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "BaseBattleSceneSling" && SlingGameManager.instance != null && SlingGameManager.instance.state == SlingGameState.PET_PICKER, 90), Why());
        return SlingGameManager.instance;
    }

    [Fact]
    public void NobodyComesSoABotIsMatchedWithItsCardAndCountdown()
    {
        Boot();
        SaveRecord(1050, 4, 2, 3);
        // A forfeited live match left its loss pending (as SlingGameManager.AutoLosePVP does), against a 1000 rating.
        PlayerPrefs.SetString("NeedUpdatePVPLossId", UserCore.Instance.mUser.UserId);
        PlayerPrefs.SetInt("NeedUpdatePVPRating", 1000);
        MatchmakingController match = Join();
        // The player's record, read from the cloud data store, with the pending loss: Elo 32 · (0 − 0.57) = −18, the
        // streak ends; it is saved back. Join searches in a room of its own.
        Assert.Equal("1032", Label("playerRating"));
        Assert.Equal("4", Label("playerWins"));
        Assert.Equal("3", Label("playerLosses"));
        Assert.Equal("", PlayerPrefs.GetString("NeedUpdatePVPLossId", ""));
        Dictionary<string, object> record = Record();
        Assert.Equal(new object[] { 1032, 3, 0 }, new[] { "pvp_rating", "pvp_losses", "pvp_streak" }.Select(k => (object)Convert.ToInt32(record[k])));
        Assert.True(Game.WaitFor(() => PhotonNetwork.room != null, 10), "room " + Why());
        Assert.Equal(Language.Get("LOC_MATCHMAKING_SEARCHING"), Label("loadingMessage"));
        Assert.Null(Game.Find("otherTeamInfoContainer"));
        float searched = Time.time;

        // Nobody comes: after the timeout the bot of bots.json (rating 1000, within pvp_rank_variance of 1032), its card and the countdown.
        Assert.True(Game.WaitFor(() => Game.Find("timeCounter") != null, 60), "timer " + Why());
        Assert.InRange(Time.time - searched, 30, 35);
        Assert.Null(PhotonNetwork.room);
        Assert.False(PhotonNetwork.connected);
        Bot bot = LevelInfoContainerScript.Instance.pvpBot;
        Assert.Equal(1000, bot.rating);
        Assert.Contains(Label("playerLabel2"), new[] { "Kim Lee", "Kim Park", "Ada Lee", "Ada Park" });
        Assert.Equal(bot.name, Label("playerLabel2"));
        Assert.InRange(int.Parse(Label("otherRating")), 1022, 1041);
        Assert.Equal(new[] { "BirdLevel1,PigLevel1", "FrogLevel1", "FoxLevel1" }.Select((pets, i) => pets.Contains(bot.pets[i].asset)), new[] { true, true, true });
        Assert.Equal(bot.pets.Select(p => p.asset), LevelInfoContainerScript.Instance.enemyPetList.Select(p => p.GetAssetInfo().asset.Name));
        Assert.True(match.otherPetInfo.All(card => card.gameObject.activeInHierarchy), Game.Show("MatchakingController"));
        Assert.True(Game.WaitFor(() => Label("timeCounter") == "3", 5), Label("timeCounter"));

        // The countdown ends in the PVP battle against the bot.
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "BaseBattleSceneSling" && SlingGameManager.instance != null && SlingGameManager.instance.state == SlingGameState.PET_PICKER, 30), "battle " + Why());
        Assert.True(LevelInfoContainerScript.Instance.isPVP);
        Assert.Null(Game.Find("pauseButton"));
    }

    [Fact]
    public void TheSpinnersCancelEndsTheSearchAndHomeGoesBackToTheMap()
    {
        Boot();
        Join();
        Assert.True(Game.WaitFor(() => PhotonNetwork.room != null, 10), Why());
        // The search's spinner stays past the hide of the screen's earlier spinner.
        Game.Wait(1.5f);
        Assert.True(Game.Tap("buttonObject"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("joinButton") != null && !LoadingSpinner.Instance.loadingCamera.activeSelf, 5), Why());
        Assert.Null(PhotonNetwork.room);
        Assert.True(Game.Tap("HomeButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "MainScene" && Game.OnWorldMap, 20), Why());
    }

    [Fact]
    public void WinningAgainstTheBotRaisesRatingAndStreakAndPaysTokens()
    {
        Boot();
        SaveRecord(1000, 4, 2, 1);
        int tokens = CurrencyCore.Instance.balanceDict["PVP_Token"], gems = CurrencyCore.Instance.balanceDict["Gem"];
        SlingGameManager battle = BotBattle();
        // Weak bot pets that don't strike back in time; this battle's prize has a gem as well as its tokens.
        foreach (Pet enemy in LevelInfoContainerScript.Instance.enemyPetList) enemy.currentHealth = 1;
        foreach (Bot.BotPet pet in LevelInfoContainerScript.Instance.pvpBot.pets) pet.speed = 0.01f;
        battle.battleResult.rewardPremiumCurrency = 1;
        int opponent = LevelInfoContainerScript.Instance.opponentRating;
        Play(battle, () => battle.state == SlingGameState.ENDED);

        // Elo: 1 (pvp_elo_base_win) + 32 · (1 − expected score); the streak is now 2.
        int rating = 1000 + (int)(1 + 32 * (1 - 1 / (1 + Math.Pow(10, (opponent - 1000) / 400.0))));
        Assert.Equal(Language.Get("LOC_RESULT_WIN"), Label("titleLabel"));
        Assert.Equal(rating.ToString(), Label("ratingLabel"));
        Assert.Equal("+" + (rating - 1000), Label("ratingDifferenceLabel"));
        Assert.Equal("5", Label("winLabel"));
        Assert.Equal("2", Label("loseLabel"));
        Assert.Equal(Language.Get("LOC_RESULT_WIN_STREAK") + " 2", Label("winStreakLabel"));
        // Tokens: pvp_standard_currency_reward 10 + min(cap 50, 5 · (streak − 1)); the label counts up to them.
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict["PVP_Token"] == tokens + 15 && CurrencyCore.Instance.balanceDict["Gem"] == gems + 1, 30), Why());
        Assert.True(Game.WaitFor(() => Label("coinRewardLabel") == "x15", 10), Label("coinRewardLabel"));
        Dictionary<string, object> record = Record();
        Assert.Equal(new object[] { rating, 5, 2, 0, 2 }, new[] { "pvp_rating", "pvp_wins", "pvp_losses", "pvp_ties", "pvp_streak" }.Select(k => (object)Convert.ToInt32(record[k])));

        // Backgrounding the app on the results screen leaves the recorded win alone (no pending loss).
        Frames.Pause(true);
        Assert.Equal("", PlayerPrefs.GetString("NeedUpdatePVPLossId", ""));
        Frames.Pause(false);
        Assert.True(Game.WaitFor(() => Game.Tap("CancelButton"), 5));
        // Another match: the record the matchmaking screen reads is the one saved, with no loss added.
        Assert.True(Game.Tap("SameLevelButton"));
        Assert.True(Game.WaitFor(() => Game.Find("playerRating") != null && Label("playerRating") == rating.ToString(), 30), Why());
        Assert.Equal("5", Label("playerWins"));
        Assert.Equal("2", Label("playerLosses"));
        // The HUD's home button (once the scene's fade-in is over) leads back to the map.
        Game.Wait(1);
        Assert.True(Game.Tap("HomeButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "MainScene" && Game.OnWorldMap, 20), Why());
    }

    [Fact]
    public void TheLiveMatchPairsTheRoundsPicksAndTellsWhoLeft()
    {
        Boot();
        // A live match's messages go through the Photon stand-in's room (all RPCs come back to this client, as the
        // server sends them); the opponent's messages are sent as its client would.
        MultiplayerService.Instance.Connect();
        PhotonNetwork.CreateRoom(null, new RoomOptions { maxPlayers = 2 }, null);
        Assert.True(Game.WaitFor(() => PhotonNetwork.room != null, 5));
        SlingGameManager manager = new GameObject("SlingGameManager").AddComponent<SlingGameManager>();
        manager.enabled = false;
        manager.currentRound = 2;
        PVPDataController live = new GameObject("PVPDataController", typeof(PhotonView), typeof(PVPDataController)).GetComponent<PVPDataController>();
        PhotonView view = live.GetComponent<PhotonView>();
        int ready = 0;
        bool? playerLeft = null;
        live.OnReadyToBattle += () => ready++;
        live.OnDisconnect += isPlayer => playerLeft = isPlayer;

        live.SendSelectedPet(0);
        view.RpcSecure("PlayerPetSelected", PhotonTargets.AllViaServer, true, "opponent", 1, 1);
        Game.Wait(0.5f);
        // A pick of another round is dropped; both picks of this round start it, with the opponent's pet.
        Assert.Equal(0, ready);
        view.RpcSecure("PlayerPetSelected", PhotonTargets.AllViaServer, true, "opponent", 2, 2);
        Assert.True(Game.WaitFor(() => ready == 1, 5));
        Assert.Equal(2, live.activeEnemyPetIndex);

        // The opponent leaves: the win is ours; our own connection drops: the loss.
        MultiplayerService.Instance.OnPhotonPlayerDisconnected(new PhotonPlayer(2));
        Assert.False(playerLeft);
        PhotonNetwork.Disconnect();
        Assert.True(Game.WaitFor(() => playerLeft == true, 5));
        live.Cleanup();
    }

    [Fact]
    public void EloRatingMovesByTheExpectedScoreAndStopsAt500()
    {
        Frames.Reset();
        new GameObject("ConfigDataManager").AddComponent<ConfigDataManager>().LoadGlobalConfig(new Dictionary<string, object> { { "pvp_elo_constant", "32" }, { "pvp_elo_base_win", "1" } });
        Func<int, float, int, int> after = (rating, score, opponent) =>
        {
            PVPStats stats = new PVPStats(new Dictionary<string, object> { { "pvp_rating", rating.ToString() } });
            stats.UpdatePVPRating(score, opponent);
            return stats.rating;
        };
        // Equal ratings: a win is the base 1 + 32 · 0.5, a loss −16, a tie nothing.
        Assert.Equal(1017, after(1000, 1, 1000));
        Assert.Equal(984, after(1000, 0, 1000));
        Assert.Equal(1000, after(1000, 0.5f, 1000));
        // 400 points apart the expected score is 10/11; the change is truncated toward zero.
        Assert.Equal(1403, after(1400, 1, 1000));
        Assert.Equal(1013, after(1000, 0.5f, 1400));
        Assert.Equal(971, after(1000, 0, 600));
        // The rating never falls below 500.
        Assert.Equal(500, after(510, 0, 510));

        // A record without some keys keeps their defaults.
        PVPStats record = new PVPStats(new Dictionary<string, object> { { "pvp_rank", 3 }, { "pvp_wins", "7" }, { "pvp_streak", 2L } });
        Assert.Equal(new[] { 3, 1000, 7, 0, 0, 2 }, new[] { record.rank, record.rating, record.wins, record.losses, record.ties, record.winStreak });
    }
}
