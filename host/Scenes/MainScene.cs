using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The world map (loaded additively under AppScene at launch, alone later): the objects the code finds by
    /// name or tag, with their scripts.
    /// </summary>
    public static class MainScene
    {
        public static void Build()
        {
            GameObject mapCamera = Scenes.Create("MapCamera", typeof(Camera), typeof(MainMenuMapCameraController));
            mapCamera.tag = "MapCamera";
            Scenes.Create("Main Camera", typeof(Camera)).tag = "MainCamera";
            Scenes.Create("Map");
            // Not a placeholder: LevelSelectionScript.Start asks it for a LevelCheckInMap that the cube doesn't have.
            GameObject pveCube = new GameObject("PVECube", typeof(BoxCollider), typeof(LevelSelectionScript));
            MapNode(pveCube, MENULOADTYPE.MAIN_LEVEL, "MainLevelMap", new Vector3(0, 5, 10));
            // The gacha building: a tap flies the camera to it and loads the Gacha scene.
            GameObject gachaBuilding = new GameObject("GachaBuilding", typeof(BoxCollider), typeof(LevelSelectionScript));
            MapNode(gachaBuilding, MENULOADTYPE.MAIN_MENU, "", new Vector3(6, 5, 10));
            gachaBuilding.GetComponent<LevelSelectionScript>().levelName = "Gacha";
            // The collection building: a tap flies the camera to it and loads the Collections scene.
            GameObject collectionBuilding = new GameObject("CollectionBuilding", typeof(BoxCollider), typeof(LevelSelectionScript));
            MapNode(collectionBuilding, MENULOADTYPE.MAIN_MENU, "", new Vector3(-6, 5, 10));
            collectionBuilding.GetComponent<LevelSelectionScript>().levelName = "Collections";
            // The PVP arena: a tap flies the camera to it and loads the Matchmaking scene.
            GameObject pvpBuilding = new GameObject("PVPBuilding", typeof(BoxCollider), typeof(LevelSelectionScript));
            MapNode(pvpBuilding, MENULOADTYPE.MAIN_MENU, "", new Vector3(12, 5, 10));
            pvpBuilding.GetComponent<LevelSelectionScript>().levelName = "Matchmaking";
            Scenes.Create("PVELevelController", typeof(MainGameLevelController));
            Scenes.Create("LevelInfoContainerScript");
            StoreParts.AddTo(Scenes.Create("Panel", typeof(MainHudController)));
            StoreParts.CheatStore();
            Scenes.Create("MainSceneController", typeof(MainSceneController)).GetComponent<MainSceneController>().aMainMenuMapCameraController = mapCamera.GetComponent<MainMenuMapCameraController>();
            // Social: among the map's buttons (shown once the camera reaches the map) the mail box, which loads the Mail
            // scene, with its unclaimed-mail badge; Facebook login and the invite button (shown to Facebook users).
            GameObject mapButtons = Scenes.Create("MapButtons");
            mapButtons.SetActive(false);
            mapCamera.GetComponent<MainMenuMapCameraController>().buttonOjbects = mapButtons;
            GameObject mailButton = Mail.LoadButton(Scenes.Create("MailButton"), "Mail");
            mailButton.transform.parent = mapButtons.transform;
            Scenes.Create("MailCounter", typeof(MailCounterLabelScript)).transform.parent = mailButton.transform;
            MainSceneController social = GameObject.Find("MainSceneController").GetComponent<MainSceneController>();
            social.fbLoginButton = Mail.Button(Scenes.Create("FBLoginButton"), "LoginFBUser", social.gameObject);
            social.requestsButton = Scenes.Create("RequestsButton", typeof(AppRequestScript));
            MapPrefabs();
            mapCamera.GetComponent<MainMenuMapCameraController>().aGamePreviewObjectPrefab = (GameObject)Resources.Load("GamePreview_v2");
            // The story check: a first start plays the intro story (with its skip button), a returning player sees the title.
            Scenes.Create("StoryCheck", typeof(StoryCheckScript));
            Button(Scenes.Create("StorySkipButton", typeof(StorySkipButtonScript)), null, "SkipStory");
            // The settings button, shown with the map's buttons once the camera reaches the map.
            GameObject settingButton = Button(Scenes.Create("SettingButton"), social.gameObject, "SettingButtonPressed");
            settingButton.SetActive(false);
            mapCamera.GetComponent<MainMenuMapCameraController>().settingButton = settingButton;
            // The back button's handler; the announcement web view (UniWebView) with its receiver of the page's messages.
            Scenes.Create("AndroidBackButton", typeof(AndroidBackButton));
            Prefabs.Register("AnnouncementManager", manager =>
            {
                GameObject page = manager.AddComponent<AnnouncementManager>().announcementPrefab;
                page.AddComponent<UniWebViewReceiver>().webView = page.AddComponent<UniWebView>();
            });
            // The map's tutorial container (tutorial data parentObject "MapTutorial"), off until the camera reaches the
            // map; its prefab Tutorial_MapWelcome has one page whose NextButton ends it.
            TutorialLoadingScript mapTutorial = Scenes.Create("MapTutorial", typeof(TutorialLoadingScript)).GetComponent<TutorialLoadingScript>();
            mapTutorial.enabled = false;
            mapCamera.GetComponent<MainMenuMapCameraController>().mTutorialLoadingScript = mapTutorial;
            Prefabs.Register("Tutorial_MapWelcome", tutorial =>
            {
                tutorial.tag = "Tutorial";
                GameObject page = tutorial.transform.Find("Page1").gameObject;
                tutorial.AddComponent<LoadedTutorialManager>().tutorialObjects = new[] { page };
                Button(page.transform.Find("NextButton").gameObject, tutorial, "NextButtonPressed");
                // The prefab holds just these scripts: it must not take on the special-case scripts that
                // LoadedTutorialManager asks for (a gacha or game-preview tutorial), as a placeholder would.
                Prefabs.Plain(tutorial);
            });
        }

        /// <summary>A map node's inspector values: what a tap on it opens, the bundle of the map it opens, where it stands.</summary>
        static void MapNode(GameObject node, MENULOADTYPE type, string bundle, Vector3 position)
        {
            LevelSelectionScript selection = node.GetComponent<LevelSelectionScript>();
            selection.menuLoadType = type;
            selection.bundleName = bundle;
            selection.levelName = "";
            selection.cameraPosition = position + new Vector3(0, 0, -20);
            node.transform.position = position;
        }

        /// <summary>An NGUI button: a tap sends functionName (with the option and its param) to target, or to the button itself.</summary>
        public static GameObject Button(GameObject button, GameObject target, string functionName, params string[] param)
        {
            ButtonFunctionCallOption option = button.GetComponent<ButtonFunctionCallOption>() ?? button.AddComponent<ButtonFunctionCallOption>();
            option.functionCallTargetObj = target ?? button;
            option.functionName = functionName;
            option.hasParameters = param.Length > 0;
            option.param = param;
            if (button.GetComponent<ButtonAnimationAndFunctionCallHandler>() == null) button.AddComponent<ButtonAnimationAndFunctionCallHandler>();
            return button;
        }

        /// <summary>A pet card (PetInfoContainerScript) with its rarity stars, one per rarity level.</summary>
        public static PetInfoContainerScript PetCard(GameObject card)
        {
            PetInfoContainerScript script = card.AddComponent<PetInfoContainerScript>();
            script.rarityStar = Enumerable.Range(1, 5).Select(i => Part(Game.PathOf(card) + "/RarityStar" + i, card, Vector3.zero)).ToArray();
            return script;
        }

        /// <summary>A new blank part of a prefab being filled (a prefab built again gets parts of its own), under parent.</summary>
        public static GameObject Part(string path, GameObject parent, Vector3 localPosition, params System.Type[] components)
        {
            GameObject part = Prefabs.Part(path);
            foreach (System.Type t in components) part.AddComponent(t);
            part.transform.parent = parent.transform;
            part.transform.localPosition = localPosition;
            return part;
        }

        /// <summary>
        /// The map prefabs (bundles): MainLevelMap holds a region node per main level of the level data (Region0 is the
        /// tutorial's); RegionN holds a waypoint per sub-level, whose child opens the game preview. The waypoint label
        /// prefab (LevelInfo_in_waypoint) has its three stars.
        /// </summary>
        static void MapPrefabs()
        {
            Prefabs.Register("MainLevelMap", map =>
            {
                for (int main = 0; main < 2; main++)
                {
                    GameObject region = Part("MainLevelMap/Region" + main, map, new Vector3(3 + 3 * main, 0, 0), typeof(BoxCollider), typeof(LevelSelectionScript), typeof(LevelCheckInMap));
                    MapNode(region, MENULOADTYPE.SUB_LEVEL, "Region" + main, new Vector3(3 + 3 * main, 0, 10));
                    region.GetComponent<LevelCheckInMap>().aLevelType = LEVEL_TYPE.LEVEL_MAIN;
                    region.GetComponent<LevelCheckInMap>().level = main;
                }
            });
            for (int main = 0; main < 2; main++)
            {
                int regionLevel = main;
                Prefabs.Register("Region" + main, region =>
                {
                    for (int sub = 1; sub <= 3; sub++)
                    {
                        GameObject stage = Part("Region" + regionLevel + "/Stage" + sub, region, new Vector3(1 + 2 * sub, -3, 0), typeof(LevelCheckInMap));
                        LevelCheckInMap check = stage.GetComponent<LevelCheckInMap>();
                        check.aLevelType = LEVEL_TYPE.LEVEL_SUB;
                        check.main_level = regionLevel;
                        check.level = sub;
                        GameObject button = Part("Region" + regionLevel + "/Stage" + sub + "/Button", stage, Vector3.zero, typeof(BoxCollider), typeof(LevelSelectionScript));
                        MapNode(button, MENULOADTYPE.LOAD_GAME_PREVIEW, "", new Vector3(1 + 2 * sub, -3, 10));
                        check.aCollider.enabled = false;
                        check.aCollider = button.GetComponent<BoxCollider>();
                    }
                });
            }
            Prefabs.Register("GamePreview_v2", preview =>
            {
                GamePreviewController controller = preview.AddComponent<GamePreviewController>();
                Button(controller.startButton, preview, "RequestBattle", "BaseBattleSceneSling", "0.5", "0.5", "", "HOLE_IN_CENTER");
                controller.startButton.SetActive(false);
                controller.otherPetContainer.AddComponent<GamePreviewMyPetScript>().petInfoObj = new[] { 1, 2, 3 }.Select(i => PetCard(Part("GamePreview_v2/Enemy" + i, controller.otherPetContainer, Vector3.zero)).gameObject).ToArray();
                controller.aMyPetScrollPanel.cellPrefab = (GameObject)Resources.Load("PetScrollCell");
                // The team pager: the arrows page between the complete teams.
                Button(controller.aMyPetScrollPanel.rightButton, controller.aMyPetScrollPanel.gameObject, "RightButtonPressed");
                Button(controller.aMyPetScrollPanel.leftButton, controller.aMyPetScrollPanel.gameObject, "LeftButtonPressed");
                // The preview's tutorial container (tutorial data parentObject "GamePreview_v2"); its prefab
                // Tutorials/GamePreview_01 has one page, ended by the start button.
                preview.AddComponent<TutorialLoadingScript>();
            });
            Prefabs.Register("Tutorials/GamePreview_01", tutorial =>
            {
                tutorial.tag = "Tutorial";
                tutorial.AddComponent<GamePreviewTutorial_01_script>();
                tutorial.AddComponent<LoadedTutorialManager>().tutorialObjects = new[] { tutorial.transform.Find("Page1").gameObject };
                Prefabs.Plain(tutorial);
            });
            Prefabs.Register("PetScrollCell", cell =>
            {
                PetScrollCellScript script = cell.AddComponent<PetScrollCellScript>();
                script.petContainers = new[] { 1, 2, 3 }.Select(i => Part("PetScrollCell/Pet" + i, cell, Vector3.zero)).ToArray();
                script.aPetInfoContainerScripts = script.petContainers.Select(PetCard).ToArray();
                script.healButtonScripts = new[] { 1, 2, 3 }.Select(i => Button(Part("PetScrollCell/Pet" + i + "/HealButton" + i, script.petContainers[i - 1], Vector3.zero, typeof(UIButton), typeof(GamePreviewHealButtonScript)), null, "HealButtonPressed").GetComponent<GamePreviewHealButtonScript>()).ToArray();
            });
            Prefabs.Register("LevelInfo_in_waypoint", info => info.AddComponent<LevelInfoInWayPointScript>().stars = new[] { 1, 2, 3 }.Select(i => (GameObject)Resources.Load("LevelInfo_in_waypoint/Star" + i)).ToArray());
        }
    }
}
