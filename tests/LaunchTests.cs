using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using LORVINOR.Services;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The launch chain from the first scene to the world map, and the rules it rests on.</summary>
public class LaunchTests : IDisposable
{
    /// <summary>
    /// The captured log. Reads and clears lock on syncLog, the synchronized wrapper that every
    /// write goes through, so they never interleave with writes from the SDK's threads.
    /// </summary>
    private readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Set in the constructor before any test body runs, so Log always has an object to lock on.
    /// </summary>
    private TextWriter syncLog;

    /// <summary>The log so far, read under the writer's lock (the SDK's threads write to it too).</summary>
    private string Log()
    {
        lock (syncLog) return log.ToString();
    }

    /// <summary>
    /// Unique per instance, and xUnit makes a new instance for each test, so no two tests share
    /// device storage.
    /// </summary>
    private readonly string persistent = Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Index-aligned with kept: kept[i] is the value environment[i] had before this test, and a
    /// null there makes Dispose remove the variable again.
    /// </summary>
    private readonly string[] environment = { "FENREREN_SETTINGS", "UNITY_PERSISTENT_DATA_PATH" };
    private readonly string[] kept;

    public LaunchTests()
    {
        StandInServer.Start();
        // Read before Start, because Player.Start overwrites UNITY_PERSISTENT_DATA_PATH.
        kept = environment.Select(Environment.GetEnvironmentVariable).ToArray();
        Debug.writer = TextWriter.Synchronized(log);
        syncLog = Debug.writer;
        Start(StandInServer.Url);
    }

    public void Dispose()
    {
        for (int i = 0; i < environment.Length; i++) Environment.SetEnvironmentVariable(environment[i], kept[i]);
        Debug.writer = Console.Error;
        // A failed delete is ignored, for example when the folder was never created.
        try { Directory.Delete(persistent, true); } catch (Exception) { }
    }

    /// <summary>A fresh engine (as a new app process) on the test's own device storage.</summary>
    private void Start(string server)
    {
        Player.Start(persistent, server);
    }

    /// <summary>The data files and the preloaded "sprite" bundle fetched from the CDN, in order.</summary>
    private string Downloads()
    {
        // A log line "Download path: .../data/levels.json?v=1" gives "levels.json"; names that are
        // neither .json files nor the bare "sprite" bundle are dropped, and the order of the log
        // is kept.
        return string.Join(" ", Log().Split('\n').Where(l => l.StartsWith("Download path: ")).Select(l => l.Split('/').Last().Split('?')[0]).Where(f => f.EndsWith(".json") || f == "sprite"));
    }

    [Fact]
    public void LaunchReachesTheWorldMapThenTheNextStartReusesUserAndFiles()
    {
        Assert.True(Game.Boot(), Game.Alert ?? "not on the world map");

        // The world map: balances, pet capacity and the default team of the new user's three starter pets.
        Assert.Contains("Panel/currencyLabel: 1000\n", Game.Labels());
        Assert.Contains("Panel/premiumLabel: 30\n", Game.Labels());
        Assert.Contains("MainSceneController/capacityLabel: Pet Limit: 20\n", Game.Labels());
        // The first team holds entitlement ids as objects; counting the ones that resolve checks
        // that three starter pets exist in the collection.
        List<object> team = (List<object>)UserCustomData.Instance.teamsList[0];
        Assert.Equal(3, team.Count(id => CollectionCore.Instance.GetEntitlementById((string)id) != null));
        Assert.Contains("start_session {cdn=2,", Log());
        Assert.Contains("app_first_launch", Log());
        // The map's HUD starts before sign-in and runs to its end: it keeps the loaded scene for the store's return.
        Assert.Equal(Application.loadedLevelName, AppController.Instance.sceneNameBeforeStore);

        // Every core module and every service reported ready; the CDN files reached their readers.
        foreach (MonoBehaviour module in new MonoBehaviour[] { UserCore.Instance, CollectionCore.Instance, GachaCore.Instance, IAPCore.Instance, SocialCore.Instance, ChatCore.Instance, CurrencyCore.Instance })
        {
            Assert.Equal(ModuleStatusType.READY, module.GetComponent<ModuleStatus>().status);
        }
        // Seven services are expected to be ready.
        Assert.Equal(7, ServiceManager.Instance.serviceObjects.Count(s => s.GetComponent<ModuleStatus>().status == ModuleStatusType.READY));
        // The order matters: the CDN files are fetched one after another, and the sprite bundle
        // comes last.
        Assert.Equal("files.json config.json services.json bundles.json preload.json tutorials.json bots.json levels.json sprite", Downloads());
        Assert.Equal("Stage 1-2", LevelDataManager.Instance.GetSubLevel(1, 2).name);
        Assert.Equal("50", ConfigDataManager.Instance.GetConfigValue("friend_limit"));
        Assert.True(AssetBundleDataHandler.Instance.assetBundleDataDict["sprite"].preload);

        // The next start: the cached user, the files kept, except the one whose kept version is not the listed one.
        string userId = UserCore.Instance.mUser.UserId;
        // Storing "0" under the file's full path as the kept version of levels.json makes it
        // differ from the listed one, so the next start is expected to fetch it again after
        // files.json.
        PlayerPrefs.SetString(Path.Combine(Path.Combine(Application.persistentDataPath, "data"), "levels.json"), "0");
        Frames.Quit();
        lock (syncLog) log.GetStringBuilder().Clear();
        // Same persistent folder as before, so the cached user and the kept files carry over into
        // this start.
        Start(StandInServer.Url);
        Assert.True(Game.Boot(), Game.Alert ?? "not on the world map");
        Assert.Equal(userId, UserCore.Instance.mUser.UserId);
        Assert.Contains("login_cached_user", Log());
        Assert.Contains("app_return_launch", Log());
        Assert.Equal("files.json levels.json", Downloads());
    }

    [Fact]
    public void LaunchWithTheServerDownEndsInTheErrorDialog()
    {
        // A loopback port with nothing listening, so every request to the server fails.
        Start("http://127.0.0.1:1/");
        Assert.False(Game.Boot(30));
        Assert.Equal("Error: " + PF.Localization.Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), Game.Alert);
    }

    [Fact]
    public void AServerMinimumAboveTheAppShowsTheUpgradeAlertThatOpensTheStore()
    {
        // A server of its own whose version config asks for at least 1.1.0 (the app is 1.0.0).
        string seed = Path.Combine(persistent + "-seed.json");
        // The replace matches the exact key-and-value text; if the shipped seed spelled it any
        // other way, the seed would stay unchanged.
        File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")).Replace("\"min_app_android\": \"1.0.0\"", "\"min_app_android\": \"1.1.0\""));
        WithOwnServer(seed, Path.Combine(StandInServer.Root, "LORVINOR", "cdn"), () =>
        {
            Assert.False(Game.Boot());
            Assert.Equal("Upgrade: " + PF.Localization.Language.Get("LOC_ALERT_UPGRADE_DETAIL"), Game.Alert);
            Assert.True(Game.Tap("OkButton"));
            Assert.Contains("OpenURL " + ConfigDataManager.Instance.GetConfigValue("google_store_url"), Log());
        });
    }

    [Fact]
    public void ASpriteBundleThatCannotBeDownloadedEndsTheLaunchInTheErrorDialog()
    {
        // A CDN of its own without the "sprite" bundle.
        string cdn = persistent + "-cdn", shipped = Path.Combine(StandInServer.Root, "LORVINOR", "cdn");
        // Copies the shipped CDN tree file by file, keeping each path relative to its root, so the
        // missing bundle is the only difference.
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            string copy = cdn + file.Substring(shipped.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        File.Delete(Path.Combine(cdn, "2", "AssetBundles", "android", "sprite"));
        WithOwnServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"), cdn, () =>
        {
            Assert.False(Game.Boot(60));
            Assert.Equal("Error: " + PF.Localization.Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), Game.Alert);
        });
    }

    /// <summary>A fresh engine against a server of its own (seed file, CDN folder), killed after test.</summary>
    private void WithOwnServer(string seed, string cdn, Action test)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // the server process can bind to that port.
        System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (System.Diagnostics.Process server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono",
            "\"" + Path.Combine(dir, "Server.exe") + "\" " + port + " --seed \"" + seed + "\" --cdn \"" + cdn + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            try
            {
                // Reads the redirected output asynchronously so the child never blocks on a full
                // pipe.
                server.BeginOutputReadLine();
                Start("http://127.0.0.1:" + port + "/");
                // The test starts only once the server answers its ping, which keeps a slow
                // process start from failing the boot.
                Assert.True(Game.WaitFor(() => Answers("http://127.0.0.1:" + port + "/ping"), 10));
                test();
            }
            finally
            {
                // Runs in finally, so the server is ended even when an assertion throws.
                server.Kill();
            }
        }
    }

    private static bool Answers(string url)
    {
        try
        {
            // Any answer other than "pong", or a WebException, counts as not ready; other
            // exceptions propagate.
            return new System.Net.WebClient().DownloadString(url) == "pong";
        }
        catch (System.Net.WebException)
        {
            return false;
        }
    }

    [Fact]
    public void FailedCloudStoreLoginStopsTheLaunch()
    {
        AppConfig().BaaSPassword = "wrong";
        Application.LoadLevel("AppScene");
        // Waits for either outcome, then half a second more, so a late arrival on the map still
        // fails the test.
        Assert.True(Game.WaitFor(() => Log().Contains("error: Unauthorized") || Game.OnWorldMap));
        Game.Wait(0.5f);
        Assert.False(Game.OnWorldMap);
        Assert.False(BaaSManager.Instance.IsLoggedIn());
    }

    private static LORVINOR.Base.AppConfig AppConfig()
    {
        return LORVINOR.Base.AppConfig.Instance;
    }

    /// <summary>
    /// The cases show the comparison is part by part and numeric: 1.9.0 is below 1.10.0, and 1.0
    /// equals 1.0.0, so a missing part counts as equal here.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", "1.1.0", true)]
    [InlineData("1.9.0", "1.10.0", true)]
    [InlineData("1.0", "1.0.1", true)]
    [InlineData("1.0.0", "1.0.0", false)]
    [InlineData("1.0", "1.0.0", false)]
    [InlineData("2.0.0", "1.9.9", false)]
    public void ForceUpgradeWhenTheAppIsBelowTheMinimum(string app, string minimum, bool upgrade)
    {
        GameObject target = new GameObject("AppController");
        Assert.Equal(upgrade, target.AddComponent<ForceUpgradeCheck>().CheckForceUpgrade(app, minimum, target, "LaunchAppUrl"));
        Assert.Equal(upgrade ? "Upgrade: " + PF.Localization.Language.Get("LOC_ALERT_UPGRADE_DETAIL") : null, Game.Alert);
    }

    [Fact]
    public void RemotelyOffServicesAreNotCreatedAndTheRestAreAwaited()
    {
        // ChartBoostHandler is switched off remotely; AdjustHandler is not listed and is still
        // expected to be created.
        ServiceRemoteController.Instance.ParseData(new Dictionary<string, object> {
            { "controlModuleName", "ServiceRemoteController" },
            { "services", new List<object> { new Dictionary<string, object> { { "name", "ChartBoostHandler" }, { "active", "false" } }, new Dictionary<string, object> { { "name", "FlurryHandler" }, { "active", "true" } } } } });
        bool loaded = false;
        ServiceManager manager = ServiceManager.Instance;
        manager.OnAllServicesLoaded += () => loaded = true;
        // Bare objects with a ModuleStatus stand for the prefabs, so the test can mark each one
        // ready by hand.
        manager.servicePrefabs = new[] { "ChartBoostHandler", "FlurryHandler", "AdjustHandler" }.Select(name => new GameObject(name, typeof(ModuleStatus))).ToList();
        manager.LoadAllServices();
        Frames.Run(0.1f);
        Assert.Equal(new[] { "FlurryHandler", "AdjustHandler" }, manager.serviceObjects.Select(s => s.name));
        // Loading completes only after every created service reports ready; the event fires within
        // one frame of the last one.
        Assert.False(loaded);
        manager.serviceObjects[0].GetComponent<ModuleStatus>().SetStatusReady();
        Frames.Run(0.1f);
        Assert.False(loaded);
        manager.serviceObjects[1].GetComponent<ModuleStatus>().SetStatusReady();
        Frames.Step();
        Assert.True(loaded);

        // No service at all: the stage is complete at once.
        loaded = false;
        // With both lists empty, the stage reports complete after a single frame.
        manager.servicePrefabs.Clear();
        manager.serviceObjects.Clear();
        manager.LoadAllServices();
        Frames.Step();
        Assert.True(loaded);
    }

    [Fact]
    public void EachPauseTimesTheHealthReminderAfresh()
    {
        Assert.True(Game.Boot(), Game.Alert ?? "not on the world map");
        FENREREN.Collections.Entitlement entitlement = CollectionCore.Instance.GetEntitlementById((string)((List<object>)UserCustomData.Instance.teamsList[0])[0]);
        Pet pet = new Pet(CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName), entitlement);
        // Health 1, below full, makes the next pause register the health reminder.
        pet.SetHealth(1);
        pet.SaveData();
        Frames.Pause(true);
        Assert.Contains("registering local notification.... 01", Log());
        Frames.Pause(false);
        Game.Wait(1);

        // Healed in full (on the entitlements that the resume reloaded): the next pause sets no reminder.
        entitlement = CollectionCore.Instance.GetEntitlementById(entitlement.Id);
        pet = new Pet(CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName), entitlement);
        pet.SetHealth(pet.maxHealth);
        pet.SaveData();
        // Cleared so the assertion that follows sees only what the second pause logged.
        lock (syncLog) log.GetStringBuilder().Clear();
        Frames.Pause(true);
        Assert.DoesNotContain("registering local notification.... 01", Log());
    }

    [Fact]
    public void AResumeWhoseVersionCheckFailsStillHidesTheSpinner()
    {
        Assert.True(Game.Boot(), Game.Alert ?? "not on the world map");
        // From now on the server refuses the SDK's calls (an app it doesn't know); the reachability probe still answers.
        typeof(FENREREN.Core.Network.FENRERENRestClient).GetField("mUrlPathV1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(FENREREN.FENRERENMain.RestClient, "/v1/app/unknown/version/1.0.0");
        Frames.Pause(true);
        Frames.Pause(false);
        Game.Wait(3);
        // After three seconds the spinner's camera must be off, even though the version check
        // failed.
        Assert.False(LoadingSpinner.Instance.loadingCamera.activeSelf);
    }
}
