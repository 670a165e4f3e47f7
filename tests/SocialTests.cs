using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using FENREREN.Core.Users;
using FENREREN.Lib.JsonUtil;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Mail, friends, Facebook login and the social graph, from the program's start in the host (taps on the map and
/// the Mail scene), against the stand-in server; then the rules they rest on (cooldowns, bonus window, mail limit).
/// </summary>
public class SocialTests
{
    /// <summary>Boots the game to the world map (new install unless device is a data folder used before);
    /// fbUser "id:First Last" is who Facebook signs in, fbFriends that user's friends.</summary>
    static string Boot(string fbUser = null, string fbFriends = null, string device = null)
    {
        SignOutOfFacebook();
        FBSettings.StandInUser = fbUser;
        FBSettings.StandInFriends = fbFriends;
        device = device ?? Path.Combine(Path.GetTempPath(), "social-" + Guid.NewGuid().ToString("N"));
        Player.Start(device, StandInServer.Url);
        // The friends' photos come from a host that the code names: this machine's server answers instead.
        WebRequest.RegisterPrefix("https://graph.facebook.com/", new ToServer());
        Assert.True(Game.Boot(), Game.Alert);
        Assert.True(Game.WaitFor(() => Game.Find("MailButton") != null, 20));
        return device;
    }

    class ToServer : IWebRequestCreate
    {
        public WebRequest Create(Uri uri) { return WebRequest.CreateDefault(new Uri(new Uri(StandInServer.Url), uri.PathAndQuery)); }
    }

    /// <summary>Facebook's session outlives a run on a device; the tests share one process, so each starts signed out.</summary>
    static void SignOutOfFacebook()
    {
        typeof(FB).GetProperty("IsLoggedIn").SetValue(null, false);
        FBSettings.StandInUser = FBSettings.StandInFriends = null;
    }

    static void LogInWithFacebook()
    {
        Assert.True(Game.Tap("FBLoginButton"));
        Assert.True(Game.WaitFor(() => Game.AlertShown, 20));
        Assert.Equal("Facebook: Your game is now linked to Facebook.", Game.Alert);
        Game.Tap("OkButton");
        Game.Wait(1);
    }

    /// <summary>Puts a mail in the player's box through the game's BaaSManager.</summary>
    static void Mail(string senderId, string item, string data, string description, DateTime date)
    {
        Dictionary<string, object> added = null;
        Action<Dictionary<string, object>> done = d => added = d;
        BaaSManager.Instance.OnAddMail += done;
        BaaSManager.Instance.AddMailToUser(senderId, "Sender " + senderId, UserCore.Instance.mUser.UserId, item, data, description, date.ToString(CultureInfo.InvariantCulture));
        Assert.True(Game.WaitFor(() => added != null, 10));
        BaaSManager.Instance.OnAddMail -= done;
    }

    /// <summary>The server's state: SDK records (e.g. "profiles") and the cloud data store ("cds").</summary>
    static Dictionary<string, object> State(string part)
    {
        return JsonUtil.Deserialize(new WebClient().DownloadString(StandInServer.Url + "standin/state"))[part] as Dictionary<string, object>;
    }

    /// <summary>The rows of a cloud data store collection, as the server keeps them.</summary>
    static List<Dictionary<string, object>> Rows(string store)
    {
        Dictionary<string, object> cds = State("cds");
        return cds.ContainsKey(store) ? ((List<object>)cds[store]).Cast<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
    }

    static List<Dictionary<string, object>> Mine(string receiver)
    {
        return Rows("Mail").Where(m => (string)m["receiverId"] == receiver).ToList();
    }

    static int Cells { get { return Game.ActiveObjects().Count(g => g.name == "MailCell(Clone)"); } }

    static void OpenMail(int cells)
    {
        Assert.True(Game.Tap("MailButton"));
        Assert.True(Game.WaitFor(() => Game.Find("InboxButton") != null && Cells == cells, 10), Game.Labels());
    }

    /// <summary>Taps the inbox tab once the list's last refresh has its answer: till then the game's spinner covers the
    /// tab, and a second refresh would hand that answer to both.</summary>
    static void TapInbox()
    {
        FieldInfo getMail = typeof(BaaSManager).GetField("OnGetMail", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.True(Game.WaitFor(() => getMail.GetValue(BaaSManager.Instance) == null, 20));
        Assert.True(Game.Tap("InboxButton"));
    }

    /// <summary>Taps the last mail's claim button and returns the alert that answers it (then closed).</summary>
    static string Claim()
    {
        Assert.True(Game.Tap("ClaimButton"));
        Assert.True(Game.WaitFor(() => Game.AlertShown, 10));
        string alert = Game.Alert;
        Game.Tap("OkButton");
        return alert;
    }

    [Fact]
    public void MailboxListsClaimsAndCountsUnclaimedMail()
    {
        Boot();
        string me = UserCore.Instance.mUser.UserId;
        DateTime sent = new DateTime(2026, 1, 2, 3, 4, 5);
        Mail(BaaSManager.SYSTEM_MAIL_ID, "Coin", "25", "Welcome coins", sent);
        Mail(BaaSManager.SYSTEM_MAIL_ID, "Gem", "3", "Some gems", sent);

        OpenMail(2);
        string labels = Game.Labels();
        Assert.Contains("MailCell(Clone)/senderLabel: Sender 0\nMailScrollPanel/MailCell(Clone)/itemNameLabel: Gem\n"
            + "MailScrollPanel/MailCell(Clone)/itemDescriptionLabel: Some gems\nMailScrollPanel/MailCell(Clone)/itemDateLabel: 01/02/2026 03:04:05", labels);
        Assert.Contains("itemNameLabel: Coin\nMailScrollPanel/MailCell(Clone)/itemDescriptionLabel: Welcome coins", labels);
        Assert.NotNull(Game.Find("mailGemIcon"));
        Assert.Null(Game.Find("MailScrollPanel/emptyLabel"));

        Assert.Equal("Claimed: Gem 3", Claim());
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict["Gem"] == 33, 10));
        Assert.True(Game.WaitFor(() => Mine(me).Count(m => (bool)m["claimed"]) == 1, 10));
        Assert.Equal("Gem", Mine(me).Single(m => (bool)m["claimed"])["itemName"]);

        // Back on the map, the badge counts what is left.
        Assert.True(Game.Tap("HomeButton"));
        Assert.True(Game.WaitFor(() => Game.Find("mailCounter") != null && Game.Find("mailCounter").GetComponent<UILabel>().text == "1", 20));
        OpenMail(1);
        Assert.Equal("Claimed: Coin 25", Claim());
        Assert.True(Game.WaitFor(() => CurrencyCore.Instance.balanceDict["Coin"] == 1025, 10));
        Assert.True(Game.WaitFor(() => Mine(me).All(m => (bool)m["claimed"]), 10));
        TapInbox();
        Assert.True(Game.WaitFor(() => Cells == 0 && Game.Find("MailScrollPanel/emptyLabel") != null, 10));
    }

    [Fact]
    public void FriendsWhoPlayGetAHeartAndTheOthersAnInvite()
    {
        TextWriter log = UnityEngine.Debug.writer;
        StringWriter output = new StringWriter();
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        try
        {
            string bobDevice = Boot("fb210:Bob Ray");
            LogInWithFacebook();
            string bob = UserCore.Instance.mUser.UserId;
            // Ann's phone writes dates the German way, Bob's the American way.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Boot("fb110:Ann Lee", "fb210:Bob Ray,fb310:Cy Doe");
            LogInWithFacebook();
            string ann = UserCore.Instance.mUser.UserId;

            UnityEngine.Debug.writer = output;
            Assert.True(Game.Tap("RequestsButton"));
            Assert.Contains("app request 'Invite': Join me", output.ToString());
            UnityEngine.Debug.writer = log;

            OpenMail(0);
            Game.Wait(2);
            Assert.True(Game.Tap("FriendsButton"));
            Assert.True(Game.WaitFor(() => Cells == 1 && Game.Find("friendLabel") != null, 10), Game.Labels());
            Assert.Equal("Bob Ray", Game.Find("friendLabel").GetComponent<UILabel>().text);
            Assert.True(Game.Tap("SendButton"));
            Assert.True(Game.WaitFor(() => Rows("EnergySent").Any(r => (string)r["senderId"] == ann), 10));
            SendButtonBehavior send = Game.Find("SendButton").GetComponent<SendButtonBehavior>();
            Assert.False(send.sendButton.isEnabled);
            Assert.Equal("icon_send_arrow_gray", send.arrowIcon.spriteName);
            Dictionary<string, object> heart = Rows("Mail").Single(m => (string)m["senderId"] == ann);
            Assert.Equal(new object[] { ann, "Ann L", bob, "asset", "HealthPack", false },
                new[] { "senderId", "senderName", "receiverId", "itemName", "itemData", "claimed" }.Select(k => heart[k]));
            Assert.Equal(bob, Rows("EnergySent").Single(r => (string)r["senderId"] == ann)["receiverId"]);

            // Once energy_send_timer has passed, the friend can be sent a heart again.
            ConfigDataManager.Instance.LoadGlobalConfig(new Dictionary<string, object> { { "energy_send_timer", "0" } });
            Assert.True(Game.Tap("FriendsButton"));
            Game.Wait(2);
            Assert.True(Game.Find("SendButton").GetComponent<SendButtonBehavior>().sendButton.isEnabled);

            // Bob claims the heart on his phone, within the quick-claim window: a heart goes back and the bonus is paid.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Boot("fb210:Bob Ray", null, bobDevice);
            Assert.Equal(bob, UserCore.Instance.mUser.UserId);
            OpenMail(1);
            Assert.NotNull(Game.Find("mailHeartIcon"));
            Assert.Equal("Claimed: HealthPack", Claim());
            Assert.True(Game.WaitFor(() => Rows("Mail").Any(m => (string)m["senderId"] == bob && (string)m["receiverId"] == ann) && CurrencyCore.Instance.balanceDict["Coin"] == 1001, 10));
            Assert.True(CollectionCore.Instance.GetAllEntitlements().Values.Count(e => e.AssetName == "HealthPack") >= 1);
        }
        finally
        {
            UnityEngine.Debug.writer = log;
            Thread.CurrentThread.CurrentCulture = culture;
            SignOutOfFacebook();
        }
    }

    /// <summary>The custom data of the user's profile, as the server keeps it.</summary>
    static Dictionary<string, object> Saved(string user)
    {
        return State("profiles").Values.Cast<Dictionary<string, object>>().Single(p => (string)p["userId"] == user)["custom"] as Dictionary<string, object>;
    }

    [Fact]
    public void FacebookLoginUpgradesAGuestOrFindsTheKnownPlayer()
    {
        try
        {
            Boot("fb220:Bob Ray");
            string bob = UserCore.Instance.mUser.UserId;
            Assert.True(UserCustomData.Instance.isGuest);
            // Bob plays as a guest, then signs in: the record that the upgrade makes gets his progress, pets and tutorials.
            UserCustomData.Instance.SetProgressionLevelDictionary(1, 2, true);
            UserCustomData.Instance.IncreasePetInventoryLimit(5, true);
            LogInWithFacebook();
            Assert.Equal(bob, UserCore.Instance.mUser.UserId);
            Assert.False(UserCustomData.Instance.isGuest);
            Dictionary<string, object> record = null;
            Assert.True(Game.WaitFor(() => new[] { "level", "sublevel", "Pets", "Tutorials" }.All((record = Rows("User").Single(r => (string)r["fbId"] == "fb220")).ContainsKey), 10));
            Assert.Equal(new object[] { bob, "fb220", "Bob Ray", "1", "2" }, new[] { "fenrerenId", "fbId", "fbName", "level", "sublevel" }.Select(k => record[k]));
            Assert.Equal(UserCustomData.Instance.unlockedAssetInfoNames, record["Pets"]);
            Dictionary<string, object> saved = Saved(bob);
            Assert.Equal("Bob R", saved["screenName"]);

            // A new install: the guest signs in to Facebook and becomes Bob again, with his progress, teams and pet space.
            Boot("fb220:Bob Ray");
            Assert.NotEqual(bob, UserCore.Instance.mUser.UserId);
            Assert.True(Game.Tap("FBLoginButton"));
            Assert.True(Game.WaitFor(() => UserCore.Instance.mUser.UserId == bob && AppController.Instance.baaSVerifiedUserId == bob, 20));
            // Saving the progress read from his record puts none of the guest's data on Bob's profile.
            Assert.Equal(saved["teamsList"], UserCore.Instance.mUser.Profiles.Current.GetCustom("teamsList"));
            Game.Wait(2);
            Assert.Equal(new[] { 1, 2, 25 }, new[] { UserCustomData.Instance.GetMainProgressLevel(), UserCustomData.Instance.GetSubProgressLevel(), UserCustomData.Instance.petInventorySpace });
            Assert.Equal(saved["teamsList"], UserCustomData.Instance.teamsList);
            Assert.Equal(saved["teamsList"], Saved(bob)["teamsList"]);
            Assert.Contains(((List<object>)UserCustomData.Instance.teamsList[0])[0], CollectionCore.Instance.GetAllEntitlements().Keys);
            Assert.Single(Rows("User"), r => (string)r["fbId"] == "fb220");
            Assert.False(Game.AlertShown, Game.Alert);
        }
        finally
        {
            SignOutOfFacebook();
        }
    }

    /// <summary>SocialCore's public calls, which no screen makes, from a short caller: two players.</summary>
    [Fact]
    public void SocialCoreKeepsFriendsInvitationsAndBlocks()
    {
        Boot();
        User a = UserCore.Instance.mUser;
        User b = null;
        User.CreateAnonymous(null, (created, error) => b = created);
        Until(() => b != null);
        User.SetCurrent(a);
        SocialCore social = SocialCore.Instance;
        Func<string> friends = () => string.Join(",", social.cachedFriendList.Select(f => f.Id));

        social.SendInvitation(b.UserId);
        Until(() => social.cachedSentInvitationDict.Count == 1);
        string invitation = social.cachedSentInvitationDict.Keys.Single();
        UserCore.Instance.mUser = b;
        social.RefreshReceivedInvitationList();
        Until(() => social.cachedReceivedInvitationDict.ContainsKey(invitation));
        social.AcceptInvitation(invitation);
        Until(() => !social.cachedReceivedInvitationDict.ContainsKey(invitation) && friends() == a.UserId);

        UserCore.Instance.mUser = a;
        social.RefreshFriendsList();
        Until(() => friends() == b.UserId);
        social.BlockUser(b.UserId);
        Until(() => social.cachedBlockList.SequenceEqual(new[] { b.UserId }) && friends() == "");
        social.UnblockUser(b.UserId);
        Until(() => social.cachedBlockList.Count == 0);
        Assert.Equal("", friends());

        social.SendInvitation(b.UserId);
        Until(() => social.cachedSentInvitationDict.Count == 2);
        invitation = social.cachedSentInvitationDict.Keys.Last();
        social.RevokeInvitation(invitation);
        Until(() => !social.cachedSentInvitationDict.ContainsKey(invitation));
        social.SendInvitation(b.UserId);
        Until(() => social.cachedSentInvitationDict.Count == 2);
        invitation = social.cachedSentInvitationDict.Keys.Last();
        UserCore.Instance.mUser = b;
        social.RefreshReceivedInvitationList();
        Until(() => social.cachedReceivedInvitationDict.ContainsKey(invitation));
        social.DeclineInvitation(invitation);
        Until(() => !social.cachedReceivedInvitationDict.ContainsKey(invitation));
        UserLoginInfo facebook = new UserLoginInfo();
        facebook.AddFacebookInfo("fb900", "fb900", new OAuthTokens { AccessToken = "t" });
        bool added = false, contact = false;
        b.AddLoginInfo(facebook, error => added = error == null);
        b.UpdateUserInformation(new Contact(new List<string> { "b@example.org" }, new List<Phone>()), (c, error) => contact = error == null);
        Until(() => added && contact);

        UserCore.Instance.mUser = a;
        social.AddFacebookFriends(new List<string> { "fb900" });
        Until(() => friends() == b.UserId);
        social.RemoveFriend(b.UserId);
        Until(() => friends() == "");
        social.AddAddressBookFriends(new List<string>(), new List<string> { "b@example.org" });
        Until(() => friends() == b.UserId);
    }

    static void Until(Func<bool> answered)
    {
        Assert.True(Game.WaitFor(answered, 10));
    }

    /// <summary>A heart goes back only to a sender not sent one within energy_send_timer minutes; the coin bonus
    /// only for a health pack younger than mail_health_claim_bonus_time minutes.</summary>
    [Fact]
    public void HealthPackClaimRespectsTheHeartCooldownAndTheBonusWindow()
    {
        Boot();
        string me = UserCore.Instance.mUser.UserId;
        ConfigDataManager.Instance.LoadGlobalConfig(new Dictionary<string, object> {
            { "energy_send_timer", "60" }, { "mail_health_claim_bonus_time", "30" }, { "mail_health_claim_bonus_amount", "7" } });
        DateTime now = AppController.Instance.GetAppTime().GetDateTime();
        Mail("ann", "asset", "HealthPack", "New", now.AddMinutes(-29));
        Mail("cy", "asset", "HealthPack", "Old", now.AddMinutes(-31));
        BaaSManager.Instance.SetEnergySentTime(me, "cy", now.AddMinutes(-59).ToString(CultureInfo.InvariantCulture));
        BaaSManager.Instance.SetEnergySentTime(me, "ann", now.AddMinutes(-61).ToString(CultureInfo.InvariantCulture));
        Assert.True(Game.WaitFor(() => Rows("EnergySent").Count(r => (string)r["senderId"] == me) == 2, 10));

        OpenMail(2);
        Assert.Equal("Claimed: HealthPack", Claim()); // cy's: too soon for a heart, too old for the bonus
        Assert.True(Game.WaitFor(() => Mine(me).Count(m => (bool)m["claimed"]) == 1, 10));
        TapInbox();
        Assert.True(Game.WaitFor(() => Cells == 1, 10));
        Assert.Equal("Claimed: HealthPack", Claim()); // ann's
        Assert.True(Game.WaitFor(() => Rows("Mail").Any(m => (string)m["senderId"] == me) && CurrencyCore.Instance.balanceDict["Coin"] == 1007, 10));
        Game.Wait(1);
        Dictionary<string, object> heart = Rows("Mail").Single(m => (string)m["senderId"] == me);
        Assert.Equal(new object[] { me, "ann", "asset", "HealthPack" }, new[] { "senderId", "receiverId", "itemName", "itemData" }.Select(k => heart[k]));
        Assert.Equal(1007, CurrencyCore.Instance.balanceDict["Coin"]);
        Assert.Equal(heart["itemDate"], Rows("EnergySent").Single(r => (string)r["senderId"] == me && (string)r["receiverId"] == "ann")["sentTime"]);
    }

    [Fact]
    public void MailboxShowsAtMostMailLimitOldestFirst()
    {
        Boot();
        ConfigDataManager.Instance.LoadGlobalConfig(new Dictionary<string, object> { { "mail_limit", "2" } });
        foreach (string name in new[] { "first", "second", "third" })
        {
            Mail(BaaSManager.SYSTEM_MAIL_ID, "Coin", "1", name, DateTime.UtcNow);
        }
        OpenMail(2);
        Game.Wait(1);
        Assert.Equal(2, Cells);
        string labels = Game.Labels();
        Assert.Contains("first", labels);
        Assert.Contains("second", labels);
        Assert.DoesNotContain("third", labels);
    }
}
