using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using FENREREN.Core.Storage;
using UnityEngine.StandIn;
using Xunit;

// Every test shares one engine (objects, frames, PlayerPrefs), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The SDK's storage across a restart: file caches through FileCacheStorage (JSON, LZF, binary
/// file) and values through PlayerPrefService over PlayerPrefs.
/// </summary>
public class SdkStorageTests
{
    private class Folder : IStorageSettings
    {
        public string storagePath { get; set; }
    }

    private readonly Folder mFolder = new Folder { storagePath = Path.Combine(Path.GetTempPath(), "sdk-storage-" + Guid.NewGuid().ToString("N")) };

    /// <summary>
    /// A new process: no engine objects, PlayerPrefs read again from their file, a new
    /// StorageManager.
    /// </summary>
    private void Restart()
    {
        Frames.Reset();
        typeof(StorageManager).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        StorageManager.Settings = mFolder;
    }

    [Fact]
    public void FileCacheIsLoadedBackFromItsNewestFile()
    {
        Restart();
        FileCacheService cache = StorageManager.GetFileCache("profile", true);
        cache.SetString("name", "Ann \"é\"");
        cache.SetInt("level", 1);
        Assert.True(cache.SaveSync());
        Thread.Sleep(20);
        cache.SetInt("level", 7);
        cache.SetObject("ids", new List<string> { "a", "b" });
        Assert.True(cache.SaveSync());
        Assert.Equal(2, Directory.GetFiles(Path.Combine(mFolder.storagePath, ".fenreren", "cache"), "profile.*").Length);

        Restart();
        AllFilesLoadFinishArgs done = null;
        StorageManager.Instance.OnLoadFinish += (sender, args) => done = args;
        StorageManager.Instance.LoadFileCachesToMemory();
        Assert.True(Frames.RunUntil(() => done != null, 10));

        Assert.Equal(1, done.FileLoadSuccess);
        FileCacheService loaded = StorageManager.GetFileCache("profile", false);
        Assert.Equal("Ann \"é\"", loaded.GetString("name"));
        Assert.Equal(7, loaded.GetInt("level"));
        Assert.Equal(new List<string> { "a", "b" }, loaded.GetObject("ids"));
        Assert.Throws<ArgumentException>(() => loaded.GetString("level"));
    }

    [Fact]
    public void PlayerPrefValuesSurviveARestart()
    {
        Restart();
        PlayerPrefService prefs = StorageManager.PlayerPrefSettings;
        prefs.DeleteAll();
        prefs.SetInt("coins", 5);
        prefs.SetFloat("volume", 0.5f);
        prefs.SetObject("ids", new List<string> { "x" });
        Assert.Throws<ArgumentException>(() => prefs.SetString("coins", "five"));
        Assert.True(prefs.SaveSync());
        // Save with a callback runs on the main thread, where PlayerPrefs may be used.
        bool? savedOnMainThread = null;
        Thread main = Thread.CurrentThread;
        prefs.Save(ok => savedOnMainThread = ok && Thread.CurrentThread == main);
        Assert.True(Frames.RunUntil(() => savedOnMainThread != null, 5));
        Assert.True(savedOnMainThread.Value);

        Restart();
        prefs = StorageManager.PlayerPrefSettings;
        Assert.Equal(5, prefs.GetInt("coins"));
        Assert.Equal(0.5f, prefs.GetFloat("volume"));
        Assert.Equal(new List<string> { "x" }, prefs.GetObject("ids"));
        prefs.DeleteKey("coins");
        Assert.False(prefs.HasKey("coins"));
    }
}
