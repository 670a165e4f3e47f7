using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The sling battle scene: the battle manager (SlingGameManager.instance) and the parts it is wired to (battle
    /// result UI, pet picker, the sling pet with its launch handle, bubble and feeding trigger, ghost pet, feed pool),
    /// with the inspector values the battle reads. The field (bundle "field_1") and the results screen ("GameResults")
    /// are prefabs, given in Prefabs below.
    /// </summary>
    public static class BaseBattleSceneSling
    {
        public static void Build()
        {
            Prefabs.Register("field_1", Field);
            Prefabs.Register("GameResults", Results);
            Prefabs.Register("GameResults_PVP", Results);
            Prefabs.Register("PausedPrefab", Paused);
            GameObject cameraObject = Scenes.Create("Main Camera", typeof(Camera), typeof(LevelIntroScript), typeof(CameraShake));
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0, 0, -10);
            Camera camera = cameraObject.GetComponent<Camera>();
            cameraObject.GetComponent<LevelIntroScript>().cam = camera;
            cameraObject.GetComponent<CameraShake>().target = cameraObject;

            // The manager and the sling parts are plain objects (not placeholders): a placeholder's empty fields would all
            // get blank objects, testField and currentField too. Wire gives the others' scene references.
            SlingGameManager manager = new GameObject("SlingGameManager", typeof(SlingGameManager)).GetComponent<SlingGameManager>();
            manager.mainCamera = camera;
            manager.comboBonuses = new[] { new BounceCombo { comboReq = 0, bonus = 1f }, new BounceCombo { comboReq = 2, bonus = 1.5f }, new BounceCombo { comboReq = 5, bonus = 2f } };
            Scenes.Create("ObjectPool", typeof(ObjectPool));

            PVEBattleResultManager result = Scenes.Create("BattleResult", typeof(PVEBattleResultManager), typeof(BattleAnimObject)).GetComponent<PVEBattleResultManager>();
            manager.battleResult = result;
            result.uiContainer = Scenes.Create("BattleUI", typeof(BoxCollider2D), typeof(Animation));
            result.uiContainer.GetComponent<BoxCollider2D>().size = new Vector2(15, 4);
            result.playerIcons = Parts("PlayerIcon", 3).Select(MainScene.PetCard).ToArray();
            result.enemyIcons = Parts("EnemyIcon", 3).Select(MainScene.PetCard).ToArray();
            result.playerIconBlockers = Parts("PlayerIconBlocker", 3);
            result.enemyIconBlockers = Parts("EnemyIconBlocker", 3);
            result.resultsPrefab = (GameObject)Resources.Load("GameResults");
            result.resultsPrefab_PVP = (GameObject)Resources.Load("GameResults_PVP");

            PetPicker picker = Scenes.Create("PetPicker", typeof(PetPicker)).GetComponent<PetPicker>();
            manager.petPicker = picker;
            picker.ui = Parts("PetPickerSlot", 3).Select(g => g.AddComponent<BattlePetUI>()).ToArray();
            picker.viewObjects = Scenes.Create("PetPickerView", typeof(BoxCollider2D));
            picker.viewObjects.GetComponent<BoxCollider2D>().size = new Vector2(15, 4);
            for (int i = 1; i <= 3; i++) MainScene.Button(Scenes.Create("PickPet" + i), picker.gameObject, "SelectPet", i.ToString());

            // The sling pet: a body named "SlingPetObject" with its collider, and the feeding trigger as a child.
            SlingPetObject sling = new GameObject("SlingPetObject", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SlingPetObject)).GetComponent<SlingPetObject>();
            manager.sling = sling;
            sling.GetComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D("SlingPet");
            sling.triggerObject = new GameObject("PetTrigger", typeof(CircleCollider2D), typeof(SlingPetTrigger));
            sling.triggerObject.transform.parent = sling.transform;
            sling.triggerObject.GetComponent<CircleCollider2D>().isTrigger = true;
            sling.triggerObject.GetComponent<CircleCollider2D>().radius = 0.8f;
            sling.triggerObject.GetComponent<SlingPetTrigger>().feedLayer = 1 << LayerMask.NameToLayer("Feed");
            sling.swapHandler = new GameObject("PetBubble", typeof(SlingPetSwapHandler)).GetComponent<SlingPetSwapHandler>();
            sling.launchHandler = new GameObject("LaunchHandle", typeof(BoxCollider2D), typeof(LineRenderer), typeof(SlingPetLaunchHandler)).GetComponent<SlingPetLaunchHandler>();
            sling.launchHandler.slingObj = sling;
            sling.launchHandler.bubbleObj = sling.swapHandler.gameObject;
            Wire(sling);
            Wire(sling.swapHandler);
            Wire(sling.launchHandler);
            manager.ghostPet = Scenes.Create("GhostPet", typeof(GhostPet)).GetComponent<GhostPet>();
            // The live match's messages (PVPDataController's RPCs go through the PhotonView on its object).
            manager.pvpController = new GameObject("PVPDataController", typeof(PhotonView), typeof(PVPDataController)).GetComponent<PVPDataController>();
            Wire(manager, "testField", "currentField", "pvpController");
            MainScene.Button(manager.pauseButton, manager.gameObject, "OnPause");

        }

        /// <summary>Each empty object or component field of the script (but those named in skip) gets a blank scene object named as the field.</summary>
        static void Wire(MonoBehaviour script, params string[] skip)
        {
            foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (skip.Contains(field.Name) || field.GetValue(script) != null) continue;
                if (field.FieldType == typeof(GameObject)) field.SetValue(script, Scenes.Create(field.Name));
                else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(script, Scenes.Create(field.Name).GetComponent(field.FieldType));
            }
        }

        static GameObject[] Parts(string name, int count)
        {
            return Enumerable.Range(1, count).Select(i => Scenes.Create(name + i)).ToArray();
        }

        /// <summary>
        /// The field: the sling's place, walls all round (the pet bounces off them), a vertical bound that sizes the
        /// field to the screen, and three columns of feed across the pet's path (attack, defence, attack).
        /// </summary>
        internal static void Field(GameObject field)
        {
            SlingGameField script = field.AddComponent<SlingGameField>();
            script.vertBound.transform.localScale = new Vector3(1, 10 / 1.1f, 1);
            script.slingPos.transform.localPosition = new Vector3(-8, -4, 0);
            Vector3[] walls = { new Vector3(0, -9, 40), new Vector3(0, 9, 40), new Vector3(-14, 0, 1), new Vector3(14, 0, 1) };
            for (int i = 0; i < walls.Length; i++)
            {
                GameObject wall = MainScene.Part("field_1/Wall" + i, field, new Vector3(walls[i].x, walls[i].y, 0), typeof(BoxCollider2D));
                wall.GetComponent<BoxCollider2D>().size = walls[i].z > 1 ? new Vector2(walls[i].z, 1) : new Vector2(1, 20);
            }
            // Feed: attack and defence pickups, tall strips that float where they spawn; three spawners across the
            // field put out one every two seconds while a round runs.
            FeedObject[] feeds = { Feed("field_1/AttackFeed", FeedType.Attack), Feed("field_1/DefenseFeed", FeedType.Defense) };
            script.spawners = new BaseSpawner[3];
            for (int i = 0; i < 3; i++)
            {
                TimedSpawner spawner = MainScene.Part("field_1/Spawner" + i, field, new Vector3(-4 + 4 * i, 0, 0), typeof(TimedSpawner)).GetComponent<TimedSpawner>();
                spawner.spawns = feeds.Select(f => new BaseSpawner.FeedSpawn { feed = f, weight = f.type == FeedType.Attack ? 0.6f : 0.4f }).ToArray();
                spawner.forceFactor = 0;
                spawner.delay = 2;
                script.spawners[i] = spawner;
            }
        }

        internal static FeedObject Feed(string path, FeedType type)
        {
            GameObject feed = (GameObject)Resources.Load(path);
            feed.layer = LayerMask.NameToLayer("Feed");
            feed.AddComponent<Rigidbody2D>().gravityScale = 0;
            BoxCollider2D box = feed.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.5f, 17);
            FeedObject script = feed.AddComponent<FeedObject>();
            script.type = type;
            script.feedValue = 10;
            script.eatEffect = script.doober = null;
            return script;
        }

        /// <summary>The pause view (PausedViewScript.ShowPauseView): resume and quit buttons.</summary>
        static void Paused(GameObject view)
        {
            view.AddComponent<PausedViewScript>();
            MainScene.Button(MainScene.Part("PausedPrefab/ResumeButton", view, Vector3.zero), view, "ResumeButtonPressed");
            MainScene.Button(MainScene.Part("PausedPrefab/QuitButton", view, Vector3.zero), view, "QuitButtonPressed");
        }

        /// <summary>The results screen: stars, and the buttons to the map, the next level, the same level and the paid continue.</summary>
        static void Results(GameObject screen)
        {
            GameResultsController results = screen.AddComponent<GameResultsController>();
            results.starObjects = Enumerable.Range(1, 3).Select(i => MainScene.Part(screen.name + "/Star" + i, screen, Vector3.zero)).ToArray();
            results.emptyStarObjects = Enumerable.Range(1, 3).Select(i => MainScene.Part(screen.name + "/EmptyStar" + i, screen, Vector3.zero)).ToArray();
            MainScene.Button(MainScene.Part(screen.name + "/ToMapButton", screen, Vector3.zero), screen, "OnToMapClick");
            MainScene.Button(MainScene.Part(screen.name + "/NextLevelButton", screen, Vector3.zero), screen, "OnToNextLevelClick");
            MainScene.Button(MainScene.Part(screen.name + "/SameLevelButton", screen, Vector3.zero), screen, "OnToSameLevelClick");
            MainScene.Button(MainScene.Part(screen.name + "/RetryYesButton", results.retryContainer, Vector3.zero), screen, "OnRetryYesButtonClick");
            MainScene.Button(MainScene.Part(screen.name + "/RetryNoButton", results.retryContainer, Vector3.zero), screen, "OnRetryNoButtonClick");
            results.retryContainer.SetActive(false);
        }
    }
}
