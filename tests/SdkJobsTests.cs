using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FENREREN;
using FENREREN.Core;
using FENREREN.Core.Users;
using FENREREN.Collections;
using FENREREN.Currency;
using FENREREN.Energy;
using FENREREN.Gachas;
using FENREREN.InAppPurchase;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Each SDK job through the SDK's own classes, started by Platform.Init, against the stand-in
/// server (stubs/Server), then the transport rules and error paths those jobs rest on.
/// </summary>
public class SdkJobsTests
{
    /// <summary>Runs frames until the SDK's callback has fired and returns what it got.</summary>
    private static Tuple<T, FENRERENError> Call<T>(Action<Action<T, FENRERENError>> call)
    {
        // The tuple itself is the signal that the callback ran, so a callback that delivers
        // (default, null) still counts as fired.
        Tuple<T, FENRERENError> result = null;
        call((value, error) => result = Tuple.Create(value, error));
        // Fails with "no callback" if the callback hasn't fired within the limit of 30 given to
        // RunUntil.
        Assert.True(Frames.RunUntil(() => result != null, 30), "no callback");
        return result;
    }

    private static T Ok<T>(Action<Action<T, FENRERENError>> call)
    {
        Tuple<T, FENRERENError> result = Call(call);
        // The failure message is built only when there is an error, and it joins the error's
        // Messages so the server's own text shows in the test output.
        Assert.True(result.Item2 == null, result.Item2 == null ? "" : string.Join(", ", result.Item2.Messages));
        return result.Item1;
    }

    /// <summary>The native side that Platform.Init finds in the scene: it records what the SDK sends it.</summary>
    private class Bridge : UnityBridgePlugin
    {
        /// <summary>
        /// Static, so every Bridge, including the one AdminManager gets, writes into this one list;
        /// every read and write takes a lock on the list.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        public override string GetUserAgent() { return "SdkJobsTests"; }

        public override void ReceiveMessage(string method, object[] args)
        {
            // Stored as "method arg1|arg2|...", the shape the energy test matches with StartsWith.
            lock (Messages) Messages.Add(method + " " + string.Join("|", args));
        }
    }

    private static void Forget(Type singleton)
    {
        // Sets the private static sInstance field to null so the next access builds a new
        // singleton; GetField returns null for a type without that field, and the SetValue call
        // then throws.
        singleton.GetField("sInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>A new run of the program (the engine and the SDK's per-process trackers new), then Platform.Init against the stand-in server.</summary>
    private static void StartPlatform()
    {
        // Resets the frames before anything else, so the Bridge below belongs to the new run and
        // not to the previous test's.
        Frames.Reset();
        Forget(typeof(FENREREN.Core.Users.Tracking.UserTrackingManager));
        Forget(typeof(FENREREN.Core.Analytics.AnalyticsManager));
        Uri server = new Uri(StandInServer.Url);
        new UnityEngine.GameObject("bridge").AddComponent<Bridge>();
        // The settings file sits in the temp folder and is named after the server's port, so it
        // survives repeated StartPlatform calls against the same server; the cached-user test
        // relies on this.
        Environment.SetEnvironmentVariable("FENREREN_SETTINGS", Path.Combine(Path.GetTempPath(), "fenreren-settings-" + server.Port + ".json"));
        // Init's callback carries only an error, so it is adapted to the (value, error) shape with
        // a null value to reuse Ok.
        Ok<object>(done => Platform.Init(error => done(null, error)));
        // Runs another half second of frames after Init has reported, before the test goes on.
        Frames.Run(0.5f);
    }

    private static User SignInAnonymous()
    {
        StartPlatform();
        return Ok<User>(done => User.CreateAnonymous(new Dictionary<string, object> { { "level", 1 } }, done));
    }

    private static string ServerState()
    {
        // A plain HTTP GET returns the server's state as text; tests only search it with Contains
        // for ids and keys, without parsing it.
        return new WebClient().DownloadString(StandInServer.Url + "standin/state");
    }

    [Fact]
    public void StartLoadsTheCachedUserAndSendsTheDeviceProfile()
    {
        User user = SignInAnonymous();
        string clientId = FENREREN.Core.Users.Tracking.UserTrackingManager.Instance.zendatix_client_id;
        // The client id appears quoted in the server's state, which shows the device profile
        // reached the server.
        Assert.Contains("\"" + clientId + "\"", ServerState());
        Assert.Contains(clientId, Ok<UserInfo>(done => UserManager.Instance.GetUserById(user.UserId, done)).DeviceIds);
        // A second start against the same settings file, with no new sign-in, must restore the
        // same user and the same current profile.
        StartPlatform();
        Assert.Equal(user.UserId, User.Current.UserId);
        Assert.Equal(user.Profiles.Current.Id, User.CurrentProfile.Id);

        // Later StartPlatform calls set the variable again, so this unreadable path stays inside
        // this test.
        Environment.SetEnvironmentVariable("FENREREN_SETTINGS", "/nonexistent/settings.json");
        Frames.Reset();
        FENRERENError error = Call<object>(done => Platform.Init(e => done(null, e))).Item2;
        Assert.NotNull(error);
    }

    [Fact]
    public void SignInByLoginInfoFindsTheSameUserAndAddLoginInfoLinksIt()
    {
        User anonymous = SignInAnonymous();
        // A GUID in "N" format gives a login unique to each run, so repeated runs against one
        // server don't find older users.
        string login = Guid.NewGuid().ToString("N");
        UserLoginInfo info = new UserLoginInfo();
        info.AddCustomInfo(login, "standin");
        Assert.Null(Call<object>(done => anonymous.AddLoginInfo(info, e => done(null, e))).Item2);

        // A separate UserLoginInfo with the same values, so the lookup has to match by content,
        // not by the object that was linked.
        UserLoginInfo again = new UserLoginInfo();
        again.AddCustomInfo(login, "standin");
        List<User> found = Ok<List<User>>(done => User.GetUsersByLoginInfo(again, done));
        Assert.Single(found);
        Assert.Equal(anonymous.UserId, found[0].UserId);

        UserLoginInfo other = new UserLoginInfo();
        other.AddCustomInfo(Guid.NewGuid().ToString("N"), "standin");
        User created = Ok<User>(done => User.Create(other, null, done));
        Assert.NotEqual(anonymous.UserId, created.UserId);
        Assert.Same(created, User.Current);
        // Creating a second user with a login that is already taken fails with
        // USER_EXIST_WITH_IDENTITY_ERROR and leaves the current user as it was.
        Assert.Equal(FENRERENError.USER_EXIST_WITH_IDENTITY_ERROR, Call<User>(done => User.Create(other, null, done)).Item2);
        Assert.Same(created, User.Current);

        User byId = Ok<User>(done => User.GetUserById(anonymous.UserId, done));
        Assert.Equal(anonymous.Profiles.Current.Id, byId.Profiles.Current.Id);
    }

    [Fact]
    public void ProfileCustomDataIsSavedAndRefreshed()
    {
        User user = SignInAnonymous();
        UserProfile profile = User.CurrentProfile;
        profile.SetCustom("level", 7);
        Assert.Same(profile, Ok<UserProfile>(done => profile.Save(done)));
        Frames.Run(0.5f);
        StartPlatform();
        // The int 7 comes back as the long 7L once it has been through the server and the restart.
        Assert.Equal(7L, User.CurrentProfile.GetCustom("level"));

        UserProfile fetched = Ok<UserProfile>(done => user.Profiles.GetById(profile.Id, true, done));
        Assert.Equal(7L, fetched.GetCustom("level"));
        profile = User.CurrentProfile;
        // The local value 1 is never saved, so the Refresh below replaces it with the server's 7.
        profile.SetCustom("level", 1);
        Ok<UserProfile>(done => profile.Refresh(true, done));
        Assert.Equal(7L, profile.GetCustom("level"));
    }

    [Fact]
    public void VersionConfigCarriesTheGamesCustomKeys()
    {
        StartPlatform();
        FENREREN.Core.Configuration.Version version = Ok<FENREREN.Core.Configuration.Version>(done => FENREREN.Core.Configuration.Version.Get(done));
        Assert.Equal("1.0.0", version.ClientVersion);
        Assert.Equal("2", version.GetCustom("cdn_version"));
    }

    [Fact]
    public void CurrenciesAreCreditedDebitedAndConverted()
    {
        SignInAnonymous();
        CurrencyBank bank = User.CurrentProfile.CurrencyBank;
        Ok<Dictionary<string, Currency>>(done => Currency.GetAll(done));
        Dictionary<string, Currency> currencies = Currency.GetAllCachedByName();
        Assert.All(new[] { "Coin", "Gem", "Heart", "PVP_Token" }, name => Assert.True(currencies.ContainsKey(name)));
        Assert.False(currencies.ContainsKey("Stamina"));

        // Traced from the starting 1000 coins: a credit of 50 gives 1050, then a debit of 10 gives
        // 1040.
        Assert.Equal(1000, Ok<BankReceipt>(done => bank.GetBalance("Coin", done)).Balance);
        Assert.Equal(1050, Ok<BankReceipt>(done => bank.Credit("Coin", 50, done)).Balance);
        Assert.Equal(1040, Ok<BankReceipt>(done => bank.Debit("Coin", 10, done)).Balance);

        // Converting 2 gems with the first exchange rule takes the gem balance from 30 to 28 and
        // the coins from 1040 to 1240, so 100 coins per gem; the receipts are keyed by currency
        // Id, not by name.
        Dictionary<string, BankReceipt> converted = Ok<Dictionary<string, BankReceipt>>(done => bank.Convert("Gem", 2, currencies["Gem"].ExchangeRules[0], done));
        Assert.Equal(28, converted[currencies["Gem"].Id].Balance);
        Assert.Equal(1240, converted[currencies["Coin"].Id].Balance);
        Dictionary<string, BankReceipt> all = Ok<Dictionary<string, BankReceipt>>(done => bank.GetAllBalances(done));
        Assert.Equal(1240, all[currencies["Coin"].Id].Balance);
        Assert.Equal(28, all[currencies["Gem"].Id].Balance);
    }

    [Fact]
    public void EnergyIsUsedRechargesAndSchedulesItsNotificationThroughTheBridge()
    {
        SignInAnonymous();
        EnergyBank bank = User.CurrentProfile.EnergyBank;
        // Stamina is the energy that the currency list above leaves out; a new profile starts with
        // 5 units, and the debit of 2 leaves 3.
        Assert.Equal(5, Ok<EnergyStatus>(done => bank.Sync("Stamina", done)).CurrentEnergy);
        List<int> ticks = new List<int>();
        // The handler runs on each timer tick and the test reads the list in RunUntil, so both
        // take the lock.
        bank.AddTimerHandler("Stamina", (sender, args) => { lock (ticks) ticks.Add(args.TimeLeft); });
        EnergyStatus used = Ok<EnergyStatus>(done => bank.Debit("Stamina", 2, done));
        Assert.Equal(3, used.CurrentEnergy);
        Assert.True(Frames.RunUntil(() => { lock (ticks) return ticks.Count > 2; }, 5));
        // Successive ticks count the time left down by one.
        lock (ticks) Assert.Equal(ticks[1] - 1, ticks[2]);
        // With two units missing, the whole recharge takes between 300 and 600.
        Assert.InRange(bank.GetTimeUntilFullRecharge("Stamina"), 300, 600);

        // A pause and resume with no time passing leaves the cached energy at 3.
        Frames.Pause(true);
        Frames.Pause(false);
        Frames.Step();
        Assert.Equal(3, bank.GetCached("Stamina").CurrentEnergy);
        // Back after 100 s away with 50 s left on the unit: that unit, and 250 s left on the next one.
        EnergyStatus stamina = bank.GetCached("Stamina");
        Frames.Pause(true);
        // While the app is paused, the non-public quit time is set 100 s back and the current
        // unit's time left to 50, so on resume 50 s finish that unit and 50 s go into a 300 s
        // unit, leaving 250.
        typeof(EnergyStatus).GetProperty("LastQuitTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(stamina, DateTime.Now.AddSeconds(-100));
        typeof(EnergyStatus).GetProperty("TimeLeftToNextEnergy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(stamina, 50);
        Frames.Pause(false);
        Frames.Step();
        Assert.Equal(4, stamina.CurrentEnergy);
        // The range down to 248 allows for the time the frames of this test have taken since.
        Assert.InRange(stamina.TimeLeftToNextEnergy, 248, 250);
        // Cleared first, so Single below sees only the notification that EnableNotification sends.
        lock (Bridge.Messages) Bridge.Messages.Clear();
        bank.EnableNotification("Stamina", "Full");
        Frames.Run(0.2f);
        Assert.Single(Bridge.Messages, m => m.StartsWith("FENRERENScheduleNotifications fenreren_Stamina|Full|"));
        // The server's Sync reports 3, not the 4 the cached status reached after the backdated
        // quit time.
        Assert.Equal(3, Ok<EnergyStatus>(done => bank.Sync("Stamina", done)).CurrentEnergy);

        // The next run finds the energy rules in the file cache.
        Forget(typeof(EnergyManager));
        StartPlatform();
        Assert.Equal(3, Ok<EnergyStatus>(done => User.CurrentProfile.EnergyBank.Sync("Stamina", done)).CurrentEnergy);
    }

    [Fact]
    public void GachaIsReadAndPlayedForItsPrice()
    {
        SignInAnonymous();
        UserProfile profile = User.CurrentProfile;
        List<Gacha> gachas = Ok<List<Gacha>>(done => Gacha.GetAll(done));
        // Single throws unless exactly one gacha is named Standard; the input that is played is
        // that gacha's first input id.
        Gacha standard = gachas.Single(g => g.Name == "Standard");
        List<GachaInput> inputs = Ok<List<GachaInput>>(done => GachaInput.GetAll(done));
        GachaInput input = inputs.Single(i => i.Id == standard.GachaInputIds[0]);
        Assert.Equal("Gem", input.Price.Name);

        int gems = Ok<BankReceipt>(done => profile.CurrencyBank.GetBalance("Gem", done)).Balance;
        List<string> won = Ok<List<string>>(done => profile.Gacha.Play(standard.Id, input.Id, done));
        Assert.Single(won);
        // Gives the SDK frames to put the won entitlement into the profile's cache before it is
        // looked up there.
        Frames.Run(0.2f);
        Assert.NotNull(profile.Entitlements.GetCached(won[0]));
        Dictionary<string, Entitlement> owned = Ok<Dictionary<string, Entitlement>>(done => profile.Entitlements.GetAll(done));
        Assert.True(owned.ContainsKey(won[0]));
        // The gem balance drops by exactly the input's price count.
        Assert.Equal(gems - input.Price.Count, Ok<BankReceipt>(done => profile.CurrencyBank.GetBalance("Gem", done)).Balance);
    }

    [Fact]
    public void AssetsEntitlementsFormulasAndConversionsArePagedAndApplied()
    {
        SignInAnonymous();
        Entitlements entitlements = User.CurrentProfile.Entitlements;
        List<Asset> assets = Ok<List<Asset>>(done => Asset.GetAll(done));
        Assert.Equal(assets.Count, Asset.GetAllCachedByName().Count);
        Assert.True(Asset.GetCachedByName("BirdLevel1").ContainsCustom("maxHealth"));
        PageIterator<Asset> assetPages = Asset.GetPageIterator(4);
        int pages = 0;
        while (Call<List<Asset>>(done => assetPages.MoveNext(done)).Item2 == null) pages++;
        // A ceiling division: with 9 assets and 4 per page, (9 + 3) / 4 = 3 pages.
        Assert.Equal((assets.Count + 3) / 4, pages);

        // Added with 5 and saved with 9; the paged read below must return the saved 9 as a long.
        Entitlement bird = Ok<Entitlement>(done => entitlements.Add("BirdLevel1", new Dictionary<string, object> { { "currentHealth", 5 } }, done));
        bird.SetCustom("currentHealth", 9);
        Ok<Entitlement>(done => bird.Save(done));
        PageIterator<Entitlement> owned = entitlements.GetPageIterator(true, 2);
        List<Entitlement> all = new List<Entitlement>();
        for (Tuple<List<Entitlement>, FENRERENError> page; (page = Call<List<Entitlement>>(done => owned.MoveNext(done))).Item2 == null; ) all.AddRange(page.Item1);
        // The three entitlements the new profile already holds plus the bird, read in pages of
        // two.
        Assert.Equal(4, all.Count);
        Assert.Equal(9L, all.Single(e => e.Id == bird.Id).GetCustom("currentHealth"));
        Entitlement frog = all.Single(e => e.AssetName == "FrogLevel1");
        Assert.Equal(frog.Id, Ok<Entitlement>(done => entitlements.Remove(frog.Id, done)).Id);
        Assert.Equal(3, Ok<Dictionary<string, Entitlement>>(done => entitlements.GetAll(done)).Count);

        List<ConversionFormula> formulas = Ok<List<ConversionFormula>>(done => ConversionFormula.GetAll(done));
        ConversionFormula fusion = formulas.Single(f => f.Name == "BirdFusion1");
        // The fusion consumes two entitlements and adds one BirdLevel2, leaving BirdLevel2 and
        // PigLevel1; the coin balance reads 900 after it, down from the starting 1000.
        ConversionResult result = Ok<ConversionResult>(done => entitlements.ApplyConversion(fusion.Id, done));
        Assert.Equal("BirdLevel2", result.Added.Single().AssetName);
        Assert.Equal(2, result.Consumed.Count);
        Assert.Equal(new[] { "BirdLevel2", "PigLevel1" }, entitlements.GetAllCached().Values.Select(e => e.AssetName).OrderBy(n => n));
        Assert.Equal(900, Ok<BankReceipt>(done => User.CurrentProfile.CurrencyBank.GetBalance("Coin", done)).Balance);
    }

    private static void Billing(bool paid)
    {
        WebClient client = new WebClient();
        client.Headers[HttpRequestHeader.ContentType] = "application/json";
        client.UploadString(StandInServer.Url + "standin/billing", "{\"paid\":" + (paid ? "true" : "false") + "}");
    }

    [Fact]
    public void PurchasesAreRedeemedOnlyWhenBillingSaysPaid()
    {
        SignInAnonymous();
        UserProfile profile = User.CurrentProfile;
        Dictionary<string, Store> stores = Ok<Dictionary<string, Store>>(done => Store.GetAll(done));
        Store google = stores.Values.Single(s => s.Name.ToLower() == StoreType.Google.ToString().ToLower());
        Assert.True(google.Catalog.ContainsKey("gem_pack_small"));

        // While billing says unpaid, the receipt is Rejected and the gem balance stays at the
        // starting 30.
        InAppPurchase unpaid = Ok<InAppPurchase>(done => profile.Store.Redeem(new GooglePlayReceipt(Guid.NewGuid().ToString(), "gem_pack_small", "e30="), done));
        Assert.Equal(InAppPurchaseStatus.Rejected, unpaid.Status);
        Assert.Equal(30, Ok<BankReceipt>(done => profile.CurrencyBank.GetBalance("Gem", done)).Balance);

        Billing(true);
        InAppPurchase paid;
        try
        {
            paid = Ok<InAppPurchase>(done => profile.Store.Redeem(new GooglePlayReceipt(Guid.NewGuid().ToString(), "gem_pack_large", "e30="), done));
        }
        finally
        {
            // Billing is set back to unpaid even when the redeem fails, so other tests find the
            // server's default.
            Billing(false);
        }
        Assert.Equal(InAppPurchaseStatus.Fulfilled, paid.Status);
        Frames.Run(0.2f);
        // The large pack grants two HealthPacks and 150 gems, taking the balance from 30 to 180.
        Assert.Equal(2, profile.Entitlements.GetAllCached().Values.Count(e => e.AssetName == "HealthPack"));
        Assert.Equal(180, Ok<BankReceipt>(done => profile.CurrencyBank.GetBalance("Gem", done)).Balance);
        Assert.Equal(InAppPurchaseStatus.Fulfilled, Ok<InAppPurchase>(done => profile.Store.GetById(paid.PurchaseId, done)).Status);
        // The store lists both purchases, the rejected one included.
        Assert.Equal(2, Ok<List<InAppPurchase>>(done => profile.Store.GetAll(done)).Count);
    }

    [Fact]
    public void SocialGraphInvitationsFriendsAndBlocks()
    {
        User ann = SignInAnonymous();
        User bob = Ok<User>(done => User.CreateAnonymous(null, done));
        User cid = Ok<User>(done => User.CreateAnonymous(null, done));
        FENREREN.SocialGraph.Social annSocial = ann.Profiles.Current.Social, bobSocial = bob.Profiles.Current.Social, cidSocial = cid.Profiles.Current.Social;

        FENREREN.SocialGraph.Invitation toBob = Ok<FENREREN.SocialGraph.Invitation>(done => annSocial.SendInvitation(bob.UserId, done));
        // The invitation shows up on the receiving side with the same id.
        Assert.Equal(toBob.Id, Ok<List<FENREREN.SocialGraph.Invitation>>(done => bobSocial.GetReceivedInvitations(done)).Single().Id);
        Ok<FENREREN.SocialGraph.Invitation>(done => bobSocial.AcceptInvitation(toBob.Id, done));
        Assert.Single(Ok<List<FENREREN.SocialGraph.Friend>>(done => annSocial.GetAllFriends(done)));
        // Accepting makes the friendship visible from both sides.
        Assert.Single(Ok<List<FENREREN.SocialGraph.Friend>>(done => bobSocial.GetFriendById(ann.UserId, done)));

        FENREREN.SocialGraph.Invitation toCid = Ok<FENREREN.SocialGraph.Invitation>(done => annSocial.SendInvitation(cid.UserId, done));
        Ok<FENREREN.SocialGraph.Invitation>(done => cidSocial.DeclineInvitation(toCid.Id, done));
        // A declined invitation doesn't stop a new one; revoking that one leaves cid with no
        // invitations and no friends.
        toCid = Ok<FENREREN.SocialGraph.Invitation>(done => annSocial.SendInvitation(cid.UserId, done));
        Assert.Single(Ok<List<FENREREN.SocialGraph.Invitation>>(done => annSocial.GetSentInvitations(done)), i => i.Id == toCid.Id);
        Ok<FENREREN.SocialGraph.Invitation>(done => annSocial.RevokeInvitation(toCid.Id, done));
        Assert.Empty(Ok<List<FENREREN.SocialGraph.Invitation>>(done => cidSocial.GetReceivedInvitations(done)));
        Assert.Empty(Ok<List<FENREREN.SocialGraph.Friend>>(done => cidSocial.GetAllFriends(done)));

        // Block returns the list of blocked ids.
        Assert.Equal(new List<string> { cid.UserId }, Ok<List<string>>(done => annSocial.Block(cid.UserId, done)));
        // A blocked user's invitation to the user who blocked them comes back as an error.
        Assert.NotNull(Call<FENREREN.SocialGraph.Invitation>(done => cidSocial.SendInvitation(ann.UserId, done)).Item2);
        Assert.Empty(Ok<List<string>>(done => annSocial.Unblock(cid.UserId, done)));
        // RemoveFriend returns the remaining friends, which is empty once bob is gone.
        Assert.Empty(Ok<List<FENREREN.SocialGraph.Friend>>(done => annSocial.RemoveFriend(bob.UserId, done)));
        Assert.Empty(Ok<List<string>>(done => annSocial.GetAllBlocks(done)));
    }

    private class AdminKeys : FENREREN.Admin.IAdminSettings
    {
        public string AdminId { get { return "standin-admin"; } }

        public string AdminSecret { get { return "standin-admin-secret"; } }
    }

    [Fact]
    public void AdminManagesAssetsAndVersions()
    {
        StartPlatform();
        // The admin side gets a Bridge of its own, which writes into the same static message list.
        FENREREN.Admin.AdminManager admin = FENREREN.Admin.AdminManager.Create(new AdminKeys(), FENRERENMain.Settings, "tester", new UnityEngine.GameObject("admin").AddComponent<Bridge>());
        List<string> verified = new List<string>();
        admin.VerifyAppSettings((type, valid) => verified.Add(type + "=" + valid));
        // One callback per settings kind, three in all, arriving in the order the assertion
        // expects.
        Assert.True(Frames.RunUntil(() => verified.Count == 3, 10));
        Assert.Equal(new[] { "AppSettings=True", "AdminSettings=True", "VersionSettings=True" }, verified);

        // A GUID suffix keeps the asset's name unique per run; the finally block deletes it even
        // when an assertion fails.
        FENREREN.Admin.UpdatableAsset rock = new FENREREN.Admin.UpdatableAsset("Items") { Name = "Rock" + Guid.NewGuid().ToString("N") };
        rock.UpdateCustomField("rarity", 2);
        Asset created = Ok<Asset>(done => admin.CreateAsset(rock, done));
        try
        {
            FENREREN.Admin.UpdatableAsset change = new FENREREN.Admin.UpdatableAsset(created);
            change.UpdateCustomField("rarity", 3);
            // The rarity written as the int 3 comes back as the long 3L.
            Assert.Equal(3L, Ok<Asset>(done => admin.UpdateAsset(change, done)).GetCustom("rarity"));
            Assert.Equal(3L, Ok<List<Asset>>(done => admin.GetAllAssets(done)).Single(a => a.Name == rock.Name).GetCustom("rarity"));
            Assert.Contains(Ok<List<FENREREN.Core.Configuration.Version>>(done => admin.GetAllVersions(done)), v => v.ClientVersion == "1.0.0");
        }
        finally
        {
            Ok<Asset>(done => admin.DeleteAsset(new FENREREN.Admin.UpdatableAsset(created), done));
        }
        Assert.DoesNotContain(Ok<List<Asset>>(done => Asset.GetAll(done)), a => a.Name == rock.Name);
    }

    [Fact]
    public void ErrorMessagesRefuseAndNotFoundIsEmptyAndAStaleTokenIsRenewed()
    {
        SignInAnonymous();
        UserProfile profile = User.CurrentProfile;
        CurrencyBank bank = profile.CurrencyBank;
        // Debiting 5000 from a balance of 1000 is refused with OTHER_ERROR_CODE and a message
        // mentioning the lower bound.
        FENRERENError refused = Call<BankReceipt>(done => bank.Debit("Coin", 5000, done)).Item2;
        Assert.Equal(FENRERENError.Code.OTHER_ERROR_CODE, refused.ErrorCode);
        Assert.Contains("lower bound", refused.Messages[0]);
        Ok<Dictionary<string, Currency>>(done => Currency.GetAll(done));
        // The second exchange rule turns 100 gems into 500 hearts; with 30 gems the server answers
        // with both messages in this order.
        FENRERENError poor = Call<Dictionary<string, BankReceipt>>(done => bank.Convert("Gem", 100, Currency.GetCachedByName("Gem").ExchangeRules[1], done)).Item2;
        Assert.Equal(new List<string> { "Insufficient funds", "Trying to convert 100 of Gem to 500 of Heart" }, poor.Messages);

        // An id that doesn't exist gives neither a value nor an error: not-found is an empty
        // success.
        Assert.Equal(Tuple.Create<Entitlement, FENRERENError>(null, null), Call<Entitlement>(done => profile.Entitlements.GetById("000000000000000000000000", done)));
        // A profile built from raw data with an id the server doesn't know; Refresh still succeeds
        // and hands back the same object.
        UserProfile gone = new UserProfile(new Dictionary<string, object> {
            { "_id", new Dictionary<string, object> { { "$oid", "000000000000000000000000" } } }, { "appId", "lorvinor" }, { "userId", profile.UserId },
            { "createdAt", new Dictionary<string, object> { { "dateTime", "2024-03-05T08:09:10.123Z" } } } });
        Assert.Same(gone, Ok<UserProfile>(done => gone.Refresh(true, done)));
        // After SyncResourceData, createdAt still holds the exact string it was built with,
        // milliseconds included.
        gone.SyncResourceData();
        Assert.Equal("2024-03-05T08:09:10.123Z", ((Dictionary<string, object>)gone.ResourceData["createdAt"])["dateTime"]);

        // The server drops its tokens; the balance read after it must still succeed, with the SDK
        // getting a new token on its own.
        new WebClient().UploadString(StandInServer.Url + "standin/expire-tokens", "");
        Assert.Equal(1000, Ok<BankReceipt>(done => bank.GetBalance("Coin", done)).Balance);
    }

    [Fact]
    public void StorageKnowsAKeyOfEveryValueType()
    {
        StartPlatform();
        FENREREN.Core.Storage.PlayerPrefService prefs = FENREREN.Core.Storage.StorageManager.PlayerPrefSettings;
        // An object value and an int value are each found by HasKey, and DeleteKey removes only
        // the key it is given.
        prefs.SetObject("sdkjobs-ids", new List<string> { "a" });
        prefs.SetInt("sdkjobs-count", 1);
        Assert.True(prefs.HasKey("sdkjobs-ids"));
        Assert.True(prefs.HasKey("sdkjobs-count"));
        prefs.DeleteKey("sdkjobs-ids");
        Assert.False(prefs.HasKey("sdkjobs-ids"));
    }

    private class Recorder : FENREREN.Core.Analytics.IAnalyticsService
    {
        /// <summary>
        /// Records calls in the order they arrive, so tests can compare the whole sequence.
        /// </summary>
        public readonly List<string> Events = new List<string>();

        public void StartSession() { Events.Add("session"); }

        public void PostEvent(string key, Dictionary<string, string> parameters)
        {
            // A null parameter dictionary records only the key; otherwise "key=value" pairs joined
            // by commas follow a space.
            Events.Add(key + (parameters == null ? "" : " " + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value))));
        }
    }

    [Fact]
    public void AnalyticsEventsReachThePlatformAndEveryRegisteredService()
    {
        SignInAnonymous();
        Recorder game = new Recorder();
        FENREREN.Core.Analytics.AnalyticsManager.Instance.Register(game);
        FENREREN.Core.Analytics.AnalyticsManager.Instance.StartSession();
        // A unique key, so the event can be found in the server's state among earlier runs.
        string key = "sdkjobs_" + Guid.NewGuid().ToString("N");
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent(key, new Dictionary<string, string> { { "gacha", "Standard" } });
        // Checked right after the calls, with no frames run, so the registered service gets them
        // at once.
        Assert.Equal(new[] { "session", key + " gacha=Standard" }, game.Events);
        // The platform's copy reaches the server only as frames run.
        Assert.True(Frames.RunUntil(() => ServerState().Contains(key), 5));
    }
}
