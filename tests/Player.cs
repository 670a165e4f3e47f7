using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// What the suites do as a player: start the app on a new device to the world map, play a sling battle, and say
/// what the screen shows when a step fails.
/// </summary>
public static class Player
{
    /// <summary>A new app process (no listener of the last test's objects) on the device whose data folder is given, set to use server.</summary>
    public static void Start(string device, string server)
    {
        Frames.Reset();
        MessengerInternal.eventTable.Clear();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", device);
        StandInServer.Start();
        Game.Root = StandInServer.Root;
        Game.Configure(server);
    }

    /// <summary>A new app process on a new device (its folder named after device), booted to the world map.</summary>
    public static void Boot(string device)
    {
        Start(Path.Combine(Path.GetTempPath(), device + "-" + Guid.NewGuid().ToString("N")), StandInServer.Url);
        Assert.True(Game.Boot(), Why());
    }

    public static string Why()
    {
        return Game.Alert ?? Application.loadedLevelName + "\n" + Game.Labels();
    }

    /// <summary>Drags the sling pet down-left by (2, 2) and lets go; the launch velocity, once the pet flies.</summary>
    public static Vector2 Sling(SlingGameManager battle)
    {
        Vector3 from = battle.sling.transform.position;
        Pointer.DragWorld(from, from + new Vector3(-2, -2, 0));
        for (int i = 0; i < 30 && battle.state == SlingGameState.SHOOTING; i++) Frames.Step();
        return battle.sling.GetComponent<Rigidbody2D>().velocity;
    }

    /// <summary>Plays as a player: picks the first living pet when asked, slings whenever the pet waits in its bubble.</summary>
    public static void Play(SlingGameManager battle, Func<bool> until, float maxGameSeconds = 900)
    {
        float end = Time.time + maxGameSeconds;
        while (!until() && Time.time < end)
        {
            Assert.False(Game.AlertShown, Why());
            if (battle.state == SlingGameState.PET_PICKER)
            {
                for (int i = 1; i <= 3; i++) Game.Tap("PickPet" + i);
            }
            else if (battle.state == SlingGameState.SHOOTING && battle.GetActivePetObj().activeSelf && !Pointer.Pending)
            {
                Sling(battle);
            }
            Frames.Step();
        }
        Assert.True(until(), Why());
    }
}
