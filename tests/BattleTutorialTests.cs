/*
 * Plays a new player's first battle from boot to the results screen. OpenTutorialLevel presses
 * down the map from the PVE cube to the first waypoint, and the start button loads
 * TutorialBattleScene. A frame-by-frame loop then acts as the player until the results title
 * appears, recording every change of the feeding tutorial's state. The checks afterwards need the
 * win text, the final spawn state and each required tutorial step among those recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Host;
using PF.Localization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Player;

/// <summary>
/// The battle tutorial: a new player's first level 0-1 goes to TutorialBattleScene, where the feeding
/// tutorial steps the player through the battle; from the program's start in the host.
/// </summary>
public class BattleTutorialTests
{
    /// <summary>The player's taps on the map: the PVE cube, region 0 (the tutorial's), its first waypoint; the preview opens.</summary>
    static GamePreviewController OpenTutorialLevel()
    {
        MainMenuMapCameraController map = GameObject.FindWithTag("MapCamera").GetComponent<MainMenuMapCameraController>();
        // Every press waits until the map camera has stopped moving, so a tap never lands while
        // the camera is still flying to a target; the first press also waits for PVECube to have
        // its next map prefab.
        Assert.True(Game.WaitFor(() => !map.isCameraMovingToTarget && Game.Find("PVECube").GetComponent<LevelSelectionScript>().NextMapPrefab != null, 20), Why());
        Assert.True(Game.Press("PVECube"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("Region0") != null && !map.isCameraMovingToTarget, 10), "no region");
        Assert.True(Game.Press("Region0"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("Stage1/Button") != null && !map.isCameraMovingToTarget, 10), "no waypoint");
        Assert.True(Game.Press("Stage1/Button"), Why());
        Assert.True(Game.WaitFor(() => Game.Find("startButton") != null, 10), Why());
        return Game.Find("GamePreview_v2").GetComponent<GamePreviewController>();
    }

    [Fact]
    public void ANewPlayersFirstLevelIsTheBattleTutorialThatStepsThroughFeedingToAWin()
    {
        Player.Boot("bt");
        // The "bt" profile is new, so the preview of its first level must report the tutorial as
        // on.
        Assert.True(OpenTutorialLevel().isTutorialOn, Why());
        Assert.True(Game.Tap("startButton"), Why());
        Assert.True(Game.WaitFor(() => Application.loadedLevelName == "TutorialBattleScene" && FeedingTutorialManager.instance != null && SlingGameManager.instance != null && SlingGameManager.instance.currentField != null, 30), Why());
        SlingGameManager battle = SlingGameManager.instance;
        Assert.True(battle.isTutorialOn);

        // The player slings whenever the pet waits in its bubble and taps the skill once it is ready in flight.
        var seen = new List<FIELD_TUTORIAL_STATE>();
        // The loop is bounded by ten minutes of game time, and ends earlier as soon as the results
        // title exists.
        float end = Time.time + 600;
        while (Game.Find("GameResults(Clone)/titleLabel") == null && Time.time < end)
        {
            // An alert on any frame fails at once, with Why() as the message.
            Assert.False(Game.AlertShown, Why());
            FIELD_TUTORIAL_STATE state = FeedingTutorialManager.instance.State;
            // A state is appended only when it differs from the last one recorded, so GOAL, GOAL,
            // GOT_RED is kept as GOAL, GOT_RED.
            if (seen.Count == 0 || seen[seen.Count - 1] != state) seen.Add(state);
            // A new drag starts only while no pointer action is pending, so one sling is never
            // started on top of another.
            if (battle.state == SlingGameState.SHOOTING && battle.GetActivePetObj().activeSelf && !Pointer.Pending)
            {
                Vector3 from = battle.sling.transform.position;
                // The pull runs (-2,-2,0) in world units from the sling's current position.
                Pointer.DragWorld(from, from + new Vector3(-2, -2, 0));
            }
            else if (battle.state == SlingGameState.FEEDING && state == FIELD_TUTORIAL_STATE.GOT_SPECIAL && battle.sling.skillButton.activeInHierarchy)
            {
                Game.Tap(battle.sling.skillButton.name);
            }
            Frames.Step();
        }
        string steps = string.Join(",", seen);
        // The recorded steps go into the failure message, so a stalled tutorial shows where it
        // stopped.
        Assert.True(Game.Find("GameResults(Clone)/titleLabel") != null, steps + "\n" + Why());
        // The test waits up to ten seconds for the label's text to become the localized win text,
        // not just for the label to exist.
        Assert.True(Game.WaitFor(() => Game.Find("GameResults(Clone)/titleLabel").GetComponent<UILabel>().text == Language.Get("LOC_RESULT_WIN"), 10), Why());
        Assert.Equal((int)FIELD_SPAWN_STATE.SWIPE, FeedingTutorialManager.instance.GetSpawnState());
        // Only presence is checked, not order, so the run may pass through other states in
        // between.
        foreach (FIELD_TUTORIAL_STATE s in new[] { FIELD_TUTORIAL_STATE.GOAL, FIELD_TUTORIAL_STATE.GOT_RED, FIELD_TUTORIAL_STATE.ATTACKING, FIELD_TUTORIAL_STATE.GOT_BLUE, FIELD_TUTORIAL_STATE.DEFENDING, FIELD_TUTORIAL_STATE.TAPPED_SPECIAL, FIELD_TUTORIAL_STATE.GOT_SWIPE, FIELD_TUTORIAL_STATE.DONE })
            Assert.True(seen.Contains(s), s + " not in " + steps);
    }
}
