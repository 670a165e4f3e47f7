using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FENREREN.Lib.JsonUtil;
using Host;
using LORVINOR.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Tutorials, announcements, the debug panel, the back button, pause/resume/quit: each job run in the host
/// from the program's start, then the rules they rest on.
/// </summary>
public class TutorialTests : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly string persistent = Path.Combine(Path.GetTempPath(), "tutorial-" + Guid.NewGuid().ToString("N"));
    private readonly string[] environment = { "FENREREN_SETTINGS", "UNITY_PERSISTENT_DATA_PATH" };
    private readonly string[] kept;

    public TutorialTests()
    {
        StandInServer.Start();
        kept = environment.Select(Environment.GetEnvironmentVariable).ToArray();
        Debug.writer = TextWriter.Synchronized(log);
        Start();
    }

    public void Dispose()
    {
        for (int i = 0; i < environment.Length; i++) Environment.SetEnvironmentVariable(environment[i], kept[i]);
        Debug.writer = Console.Error;
        try { Directory.Delete(persistent, true); } catch (Exception) { }
    }

    /// <summary>A fresh engine (a new app process) on the test's own device storage.</summary>
    private void Start()
    {
        Player.Start(persistent, StandInServer.Url);
    }

    private static void BootToMap()
    {
        Assert.True(Game.Boot(), Game.Alert ?? "not on the world map");
        Assert.True(Game.WaitFor(() => Game.Find("MapButtons") != null, 20));
    }

    private static List<Dictionary<string, object>> Rows(string store)
    {
        Dictionary<string, object> cds = JsonUtil.Deserialize(new WebClient().DownloadString(StandInServer.Url + "standin/state"))["cds"] as Dictionary<string, object>;
        return cds.ContainsKey(store) ? ((List<object>)cds[store]).Cast<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
    }

    [Fact]
    public void MapTutorialShowsToANewPlayerIsKeptLocallyAndInTheCloudAndNotShownAgain()
    {
        BootToMap();
        // A first start: the intro story with its skip button, which ends it.
        Assert.True(Game.Tap("StorySkipButton"));
        Assert.Null(Game.Find("StorySkipButton"));
        // The camera reached the map and turned on the map's tutorial container: its overlay shows, the back button is off.
        Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") != null, 10), Game.Show());
        Assert.False(AndroidBackButton.Instance.backButtonEnabled);

        // The player's cloud record (as a Facebook login makes it): the tutorial progress is written to it.
        Dictionary<string, object> record = null;
        BaaSManager.Instance.OnCreateUser += data => record = data;
        BaaSManager.Instance.CreateUserById(UserCore.Instance.mUser.UserId, "fb-tutorial-" + Guid.NewGuid().ToString("N"), "Tutor");
        Assert.True(Game.WaitFor(() => record != null, 10));
        UserCustomData.Instance.userBaaSData = record;

        Assert.True(Game.Tap("NextButton"));
        Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") == null, 5));
        Assert.True(AndroidBackButton.Instance.backButtonEnabled);
        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_MapTutorial"));
        Assert.True(Game.WaitFor(() => Rows("User").Any(r => r["objectId"].ToString() == record["objectId"].ToString() && r.ContainsKey("Tutorials")), 10));
        Assert.Equal(new object[] { "MapTutorial,2", "Gacha,0", "GamePreview_v2,0" }, (List<object>)Rows("User").Single(r => r["objectId"].ToString() == record["objectId"].ToString())["Tutorials"]);

        // The next start resumes past it.
        Frames.Quit();
        Start();
        BootToMap();
        Game.Wait(2);
        Assert.Null(GameObject.FindWithTag("Tutorial"));
        Assert.Null(Game.Find("StorySkipButton"));
    }

    /// <summary>The config the game reads (the local file's and the CDN's values), for a test to name its own pages in.</summary>
    private static Dictionary<string, object> Config()
    {
        return (Dictionary<string, object>)typeof(ConfigDataManager).GetField("configData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ConfigDataManager.Instance);
    }

    private static string Page(string name)
    {
        return StandInServer.Url + "cdn/2/announcements/" + name;
    }

    private static GameObject WebView { get { return Game.Find("announcementPrefab(Clone)"); } }

    [Fact]
    public void AnnouncementsFromTheConfigShowInTurnAndADontShowAgainCloseIsRemembered()
    {
        BootToMap();
        // The config names two pages: the first within its time window, the second without options.
        Dictionary<string, object> config = Config();
        config["announcement_urls"] = Page("welcome.html") + "," + Page("news.html");
        config["announcement_options"] = new Dictionary<string, object> { { Page("welcome.html"), new Dictionary<string, object> {
            { "start_time", DateTime.UtcNow.AddDays(-1).ToString("o") }, { "end_time", DateTime.UtcNow.AddDays(1).ToString("o") }, { "total_open_count", "3" } } } };
        GameObject.Find("MainSceneController").SendMessage("CheckAnnouncement");

        // The first page loads from this machine; the player closes it with "don't show again".
        Assert.True(Game.WaitFor(() => WebView != null && WebView.GetComponent<UniWebView>().url == Page("welcome.html"), 5));
        Game.Wait(1);
        Assert.True(Game.Tap("announcementPrefab(Clone)"));
        Assert.True(Game.WaitFor(() => WebView != null && WebView.GetComponent<UniWebView>().url == Page("news.html"), 5));
        Assert.False(string.IsNullOrEmpty(CustomPlayerPrefs.GetAnnouncementDisabledTime(Page("welcome.html"))));
        Assert.Equal(1, CustomPlayerPrefs.GetAnnouncementViewCount(Page("welcome.html")));

        // The second is closed plainly: nothing is remembered and no page is left.
        Game.Wait(1);
        Assert.True(Game.Tap("announcementPrefab(Clone)"));
        Assert.True(Game.WaitFor(() => WebView == null, 5));
        Assert.Null(CustomPlayerPrefs.GetAnnouncementDisabledTime(Page("news.html")));
        Assert.Equal(0, CustomPlayerPrefs.GetAnnouncementViewCount(Page("news.html")));
    }

    [Fact]
    public void DebugPanelShowsVersionsAndProfileAndTheBackButtonClosesViewsOrAsksToQuit()
    {
        BootToMap();
        DebugViewScript debug = DebugViewScript.Instance;
        Frames.Step();
        Assert.Equal(new[] { AppConfig.Instance.BuildNumber, "1.0.0", "2", "StandIn", UserCore.Instance.mUser.Profiles.Current.Id },
            new[] { debug.buildLabel, debug.platformLabel, debug.contentLabel, debug.environmentLabel, debug.userIdLabel }.Select(l => l.text));
        debug.SendMessage("QuitButtonPressed");
        Frames.Step();
        Assert.Null(Game.Find("__DebugPrefab"));

        // The settings button, shown with the map, opens the settings panel.
        Assert.True(Game.WaitFor(() => Game.Tap("SettingButton"), 10), Player.Why());
        Assert.NotNull(Game.Find("SettingsPrefab(Clone)"));

        // Back is off while the map tutorial shows.
        Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") != null, 10));
        Keys.Tap(KeyCode.Escape);
        Game.Wait(0.2f);
        Assert.False(Game.AlertShown);
        Assert.True(Game.Tap("NextButton"));
        Assert.True(Game.WaitFor(() => GameObject.FindWithTag("Tutorial") == null, 5));

        // An open view is closed first; then, on the world map, back asks to quit.
        GameObject view = new GameObject("OpenView");
        AndroidBackButton.Instance.SetPopupObject(view);
        Keys.Tap(KeyCode.Escape);
        Game.Wait(0.2f);
        Assert.Null(Game.Find("OpenView"));
        Assert.False(Game.AlertShown);
        Game.Wait(1);
        Keys.Tap(KeyCode.Escape);
        Assert.True(Game.WaitFor(() => Game.AlertShown, 3));
        Assert.Equal("Quit: Are you sure?", Game.Alert);
    }

    private static int Scheduled { get { return AndroidJavaObject.calls.Count(c => c.EndsWith(".fenrerenScheduleNotifications")); } }

    [Fact]
    public void PauseSchedulesRemindersResumeCancelsSyncsAndChecksContentAndQuitSchedulesAgain()
    {
        BootToMap();
        // The time sync's source (www.google.com) answered from this machine's server.
        Assert.NotEqual(0, AppController.Instance.GetAppTime().GetGameTime());
        FENREREN.Collections.Entitlement entitlement = CollectionCore.Instance.GetEntitlementById((string)((List<object>)UserCustomData.Instance.teamsList[0])[0]);
        Pet pet = new Pet(CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName), entitlement);
        pet.SetHealth(1);
        pet.SaveData();
        string saved = entitlement.GetCustom("lastHealthUpdate").ToString();
        Game.Wait(0.1f);

        // Pause: the damaged pet's health saved anew, the two reminders cancelled, the health reminder set.
        AndroidJavaObject.calls.Clear();
        Frames.Pause(true);
        Assert.NotEqual(saved, entitlement.GetCustom("lastHealthUpdate").ToString());
        Assert.Equal(3, Scheduled);

        // Resume, with content older than the server's: cancelled, app_resume posted, the CDN-changed alert.
        AppController.Instance.CDN_VERSION = "1";
        lock (Debug.writer) log.GetStringBuilder().Clear();
        Frames.Pause(false);
        Assert.Equal(5, Scheduled);
        lock (Debug.writer) Assert.Contains("event app_resume", log.ToString());
        Assert.True(Game.WaitFor(() => Game.AlertShown, 10));
        Assert.StartsWith("Update: ", Game.Alert);

        // Quit does what a pause does (the app is paused first, as a phone does, then quits).
        AndroidJavaObject.calls.Clear();
        Frames.Quit();
        Assert.Equal(6, Scheduled);
    }

    [Fact]
    public void ResumeWithoutNetworkShowsTheNetworkErrorAndLeavesTheRemindersAlone()
    {
        BootToMap();
        Frames.Pause(true);
        AndroidJavaObject.calls.Clear();
        // The probe's host (www.google.com) is sent to this machine; here nothing answers there.
        System.Reflection.PropertyInfo server = typeof(Game).GetProperty("ServerUrl");
        server.SetValue(null, "http://127.0.0.1:1/");
        try
        {
            Frames.Pause(false);
        }
        finally
        {
            server.SetValue(null, StandInServer.Url);
        }
        Assert.Equal("Error: The network is unreachable.", Game.Alert);
        Assert.Equal(0, Scheduled);
    }

    private static Dictionary<string, object> Parent(string name, string index, params string[] childRequirements)
    {
        return new Dictionary<string, object> { { "name", name }, { "index", index }, { "parentObject", name }, { "tutorial",
            childRequirements.Select((r, i) => (object)new Dictionary<string, object> { { "name", name + (i + 1) }, { "index", (i + 1).ToString() }, { "prefabName", "" }, { "requirements", r } }).ToList() } };
    }

    /// <summary>The container named parent starts (as the scene does) and loads its next tutorial step.</summary>
    private static void StartContainer(string parent)
    {
        new GameObject(parent).AddComponent<TutorialLoadingScript>();
        Frames.Step();
    }

    [Fact]
    public void TutorialStepsFollowSavedProgressAndRequirementsAndTheCloudRestoresEveryParent()
    {
        TutorialDataManager.Instance.tutorialData.Clear();
        // A has two steps (prefab-less: each is done when it loads); B's step needs A's progress at 3 (both A steps done).
        TutorialDataManager.Instance.LoadTutorialData(new Dictionary<string, object> { { "tutorialList", new List<object> { Parent("A", "1", "", ""), Parent("B", "2", "1-3") } } });

        StartContainer("B");
        Assert.Equal(0, CustomPlayerPrefs.GetTutorial("tutorial_B"));
        StartContainer("A");
        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_A"));
        StartContainer("B");
        Assert.Equal(0, CustomPlayerPrefs.GetTutorial("tutorial_B"));
        StartContainer("A");
        Assert.Equal(3, CustomPlayerPrefs.GetTutorial("tutorial_A"));
        StartContainer("A");
        Assert.Equal(3, CustomPlayerPrefs.GetTutorial("tutorial_A"));
        StartContainer("B");
        Assert.Equal(2, CustomPlayerPrefs.GetTutorial("tutorial_B"));

        // On another device the cloud record's list sets each parent's progress.
        PlayerPrefs.DeleteAll();
        MainSceneController main = new GameObject("MainSceneController").AddComponent<MainSceneController>();
        typeof(MainSceneController).GetMethod("CheckTutorialFromBaas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(main, new object[] { new List<object> { "A,3", "B,2" } });
        Assert.Equal(new[] { 3, 2 }, new[] { "A", "B" }.Select(p => CustomPlayerPrefs.GetTutorial("tutorial_" + p)));
    }

    [Fact]
    public void AnnouncementsShowWithinTheirWindowAfterTheirIntervalAndUpToTheirCount()
    {
        Dictionary<string, object> config = Config();
        string[] ids = Enumerable.Range(1, 8).Select(i => Page("news.html") + "?id=" + i).ToArray();
        Func<double, double, Dictionary<string, object>> window = (fromDays, toDays) => new Dictionary<string, object> {
            { "start_time", DateTime.UtcNow.AddDays(fromDays).ToString("o") }, { "end_time", DateTime.UtcNow.AddDays(toDays).ToString("o") } };
        Dictionary<string, object> options = new Dictionary<string, object> {
            { ids[0], window(-1, 1) },                                     // open, never dismissed: shown
            { ids[1], window(1, 2) },                                      // not started yet
            { ids[2], new Dictionary<string, object>() },                  // no window given: the window is empty
            { ids[3], window(-1, 1) }, { ids[4], window(-1, 1) }, { ids[5], window(-1, 1) } };
        ((Dictionary<string, object>)options[ids[3]])["interval"] = "1";   // dismissed 2 h ago, 1 h interval: shown again
        ((Dictionary<string, object>)options[ids[5]])["total_open_count"] = "1";  // dismissed a day ago, already seen once
        config["announcement_urls"] = string.Join(",", ids);
        config["announcement_options"] = options;
        CustomPlayerPrefs.SetAnnouncementDisabledTime(ids[3], DateTime.Now.AddHours(-2));
        CustomPlayerPrefs.SetAnnouncementDisabledTime(ids[4], DateTime.Now.AddHours(-2));  // default interval is 24 h
        CustomPlayerPrefs.SetAnnouncementDisabledTime(ids[5], DateTime.Now.AddHours(-25));
        CustomPlayerPrefs.SetAnnouncementViewCount(ids[5]);
        CustomPlayerPrefs.SetAnnouncementDisabledTime(ids[6], DateTime.Now.AddHours(-1));  // no options: 24 h pause
        CustomPlayerPrefs.SetAnnouncementDisabledTime(ids[7], DateTime.Now.AddHours(-25));

        new GameObject("MainSceneController").AddComponent<MainSceneController>().SendMessage("CheckAnnouncement");
        List<string> shown = (List<string>)typeof(AnnouncementManager).GetField("announcementUrls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AnnouncementManager.Instance);
        Assert.Equal(new[] { ids[0], ids[3], ids[7] }, shown);
    }

    [Fact]
    public void HealthReminderIsTimedFromThePetsMissingHealthAndRegenRate()
    {
        BootToMap();
        FENREREN.Collections.Entitlement entitlement = CollectionCore.Instance.GetEntitlementById((string)((List<object>)UserCustomData.Instance.teamsList[0])[0]);
        AssetInfo asset = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
        Pet pet = new Pet(asset, entitlement);
        pet.SetHealth(pet.maxHealth - 10);
        pet.SaveData();
        Frames.Pause(true);
        // (missing 10 + 1) / regenRate steps of health_regen_rate (60) seconds, less the seconds since the pet's update.
        float expected = (float)Math.Floor(11.0 / int.Parse(asset.asset.GetCustom("regenRate").ToString()) * 60);
        float timer = (float)typeof(AppController).GetField("notificationTimeInSecondForAll", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AppController.Instance);
        Assert.InRange(timer, expected - 2, expected);
    }
}
