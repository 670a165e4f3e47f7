using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The tutorial battle: the sling battle scene played as the tutorial level (SlingGameManager.isTutorialOn), with the
    /// feeding tutorial's manager and its step objects, and a field whose tutorial rounds each have one spawner (attack,
    /// defence, skill, then attack feed for the swipe).
    /// </summary>
    public static class TutorialBattleScene
    {
        public static void Build()
        {
            BaseBattleSceneSling.Build();
            Prefabs.Register("field_1", Field);
            // The tutorial pet's skill (pet data "activeSkill", default SplitterSkill): it holds the pet still a second.
            Prefabs.Register("SplitterSkill", skill => skill.AddComponent<SplitterPetSkill>().activationTime = 1);
            SlingGameManager manager = GameObject.Find("SlingGameManager").GetComponent<SlingGameManager>();
            manager.isTutorialOn = true;
            SlingPetObject sling = manager.sling;
            MainScene.Button(sling.skillButton, sling.gameObject, "ActivateSkill");

            // The steps: each shows while its state is on; the goal step starts the shooting and asks for a pull, the swipe step hands on to
            // GOT_SWIPE (the round then ends), the done step ends the round on the battle result.
            FeedingTutorialManager tutorial = Scenes.Create("FeedingTutorialManager", typeof(FeedingTutorialManager)).GetComponent<FeedingTutorialManager>();
            GameObject result = manager.battleResult.gameObject;
            tutorial.statePrefabs = new[]
            {
                Step(FIELD_TUTORIAL_STATE.GOAL, 1, manager.gameObject, "StartRoundComplete", FIELD_TUTORIAL_STATE.SLING),
                Step(FIELD_TUTORIAL_STATE.SLING, 0, null, null, FIELD_TUTORIAL_STATE.NONE),
                Step(FIELD_TUTORIAL_STATE.SWIPE, 1, null, null, FIELD_TUTORIAL_STATE.GOT_SWIPE),
                Step(FIELD_TUTORIAL_STATE.DONE, 1, result, "OnRoundDone", FIELD_TUTORIAL_STATE.NONE),
            };
        }

        static StatePrefabs Step(FIELD_TUTORIAL_STATE state, int timeout, GameObject target, string method, FIELD_TUTORIAL_STATE next)
        {
            FeedingTutorialState step = Scenes.Create("TutorialStep_" + state, typeof(FeedingTutorialState)).GetComponent<FeedingTutorialState>();
            step.state = state;
            step.timeout = timeout;
            step.target = target;
            step.method = method;
            step.nextState = next;
            step.gameObject.SetActive(false);
            return new StatePrefabs { stateObj = step };
        }

        /// <summary>The level's field with the four tutorial rounds, one spawner each, across the pet's path.</summary>
        static void Field(GameObject field)
        {
            BaseBattleSceneSling.Field(field);
            SlingGameField script = field.GetComponent<SlingGameField>();
            FeedObject[] feeds = script.spawners[0].spawns.Select(s => s.feed).ToArray();
            FeedObject[] kinds = { feeds.First(f => f.type == FeedType.Attack), feeds.First(f => f.type == FeedType.Defense), BaseBattleSceneSling.Feed("field_1/SkillFeed", FeedType.Skill), feeds.First(f => f.type == FeedType.Attack) };
            script.tutorialRounds = new GameObject[kinds.Length];
            script.spawners = new BaseSpawner[kinds.Length];
            script.spawnerCountsPerRound = new int[kinds.Length];
            for (int i = 0; i < kinds.Length; i++)
            {
                script.tutorialRounds[i] = MainScene.Part("field_1/TutorialRound" + i, field, Vector3.zero);
                ReplacementSpawner spawner = MainScene.Part("field_1/TutorialSpawner" + i, field, new Vector3(-4, 0, 0), typeof(ReplacementSpawner)).GetComponent<ReplacementSpawner>();
                spawner.spawns = new[] { new BaseSpawner.FeedSpawn { feed = kinds[i], weight = 1 } };
                spawner.forceFactor = 0;
                spawner.delay = 1;
                script.spawners[i] = spawner;
                script.spawnerCountsPerRound[i] = 1;
            }
        }
    }
}
