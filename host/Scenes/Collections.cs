using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The collection scene (catalogue, details, heal, fuse, sell, space, teams): the objects the code finds by name
    /// or tag, with their scripts, and the prefabs it instantiates with the inspector values the code indexes or calls
    /// by name (button targets, list sizes, hierarchy). NGUI's root is 1280 units high and 2 world units, so drops
    /// are judged in world units as the code expects (team slot ±0.1, sell board below y -0.3): on the 960x640 screen
    /// the team slots of the page shown are at (330,470), (480,470), (630,470), the sell board below y 224.
    /// </summary>
    public static class Collections
    {
        const float UIScale = 2f / 1280f;

        static Vector3 Centre { get { return new Vector3(UIPositionHelpUtil.GetScreenWidth() / 2f, 640f, 0f); } }

        public static void Build()
        {
            Scenes.Create("2DCamera", typeof(Camera), typeof(UICamera));
            Scenes.Create("3DPetCamera", typeof(Camera));
            Scenes.Create("Collection3DPetCamera", typeof(Camera)).tag = "Collection3DPetCamera";
            GameObject root = Scenes.Create("UI Root");
            root.transform.localScale = Vector3.one * UIScale;
            GameObject panel = root.transform.Find("Panel").gameObject;
            // NGUI's anchor puts the panel at the screen's bottom-left corner, where ButtonCopyReaction measures a touch
            // from; the scroll and the boards sit at the screen's centre, so a drop lands where they show.
            panel.transform.localPosition = -Centre;
            panel.AddComponent<MainHudController>();
            Button(panel, "HomeButton", panel, "HomeButtonPressed");

            GameObject sceneObject = Scenes.Create("CollectionSceneController", typeof(CollectionSceneController), typeof(CollectionTeamListSaveScript));
            CollectionSceneController scene = sceneObject.GetComponent<CollectionSceneController>();
            scene.panel2DTransform = panel.transform;
            scene.collectionScrollPrefab = Prefab("CollectionScroll", CollectionScroll);
            scene.teamManageBoardPrefab = Prefab("TeamManagementBoard", TeamBoard);
            scene.sellManageBoardPrefab = Prefab("SellManagementBoard", SellBoard);
            Button(panel, "CollectionTab", sceneObject, "CollectionButtonPressed");
            Button(panel, "TeamTab", sceneObject, "TeamButtonPressed");
            Button(panel, "SellTab", sceneObject, "SellButtonPressed");
        }

        // The scroll view: the catalogue or the owned pets in rows of four, with the filter and sort menus.
        static void CollectionScroll(GameObject root)
        {
            root.transform.localPosition = Centre;
            root.tag = "CollectionScroll";
            GameObject view = root.transform.Find("CollectionScrollPanel").gameObject;
            CollectionTeamScrollPanelScript scroll = view.AddComponent<CollectionTeamScrollPanelScript>();
            view.AddComponent<UIDraggablePanel>();
            scroll.cellStep = new Vector3(0f, -200f, 0f);
            scroll.cellPrefab = Prefab("CollectionCell", CollectionCell);
            Button(view, "StatFilterButton", view, "ToggleButtonPressed", "stat");
            Button(view, "AffinityFilterButton", view, "ToggleButtonPressed", "affinity");
            Button(view, "OrderButton", view, "OrderButtonPressed");
            Button(scroll.addMoreSpaceButton, null, view, "ShowBuyMoreSpaceOption");
            scroll.FilterButtonContainer_stat.SetActive(false);
            scroll.FilterButtonContainer_affinty.SetActive(false);
            foreach (string stat in new[] { "ALL", "RARITY", "EVOLVE", "HP", "ATK" })
            {
                Button(scroll.FilterButtonContainer_stat, "Filter_" + stat, view, "ResetFilterNow", stat, "stat");
            }
            foreach (string affinity in new[] { "FIRE", "WATER", "EARTH", "AIR" })
            {
                Button(scroll.FilterButtonContainer_affinty, "Filter_" + affinity, view, "ResetFilterNow", affinity, "affinity");
            }
            Button(scroll.FilterButtonContainer_affinty, "Filter_ANY", view, "ResetFilterNow", "ALL", "affinity");
        }

        static void CollectionCell(GameObject root)
        {
            CollectoinCellScript cell = root.AddComponent<CollectoinCellScript>();
            cell.button1Object = cell.button2Object = cell.button3Object = cell.button4Object = null;
            cell.buttonXPositions = new[] { -360f, -120f, 120f, 360f };
            cell.buttonPrefab = Prefab("CollectionButton", CollectionButton);
        }

        // One pet of the grid: a tap opens its details, a long press drags a copy (CollectionButtonreleased).
        static void CollectionButton(GameObject root)
        {
            CollectionCellButtonScript button = root.AddComponent<CollectionCellButtonScript>();
            root.AddComponent<CollectionCellButtonReactionHandler>();
            root.AddComponent<UIDragPanelContents>();
            Button(root, null, root, "LoadDetailView");
            button.detailViewPrefab = Prefab("CollectionDetailView", DetailView);
            button.petInfoObject = Prefab("PetInfo", PetInfo);
        }

        static void PetInfo(GameObject root)
        {
            PetInfoContainerScript info = root.AddComponent<PetInfoContainerScript>();
            info.rarityStar = Stars(root, 4);
        }

        static void DetailView(GameObject root)
        {
            CollectionDetailController detail = root.AddComponent<CollectionDetailController>();
            detail.rarityStarts = Stars(root, 4);
            foreach (UISprite icon in new[] { detail.ingredientIcon1, detail.ingredientIcon2, detail.ingredientIcon3, detail.ingredientIcon4 })
            {
                icon.spriteName = "ui_xsymbol";
            }
            detail.petZoomBackButton.SetActive(false);
            detail.timeLeftLabel.transform.parent = detail.TimerObject.transform;
            detail.TimerObject.SetActive(false);
            detail.rechedMaxLabel.SetActive(false);
            Button(detail.healButton.gameObject, null, root, "HealPet");
            Button(detail.sellButton.gameObject, null, root, "SellPet");
            Button(detail.fuseButton.gameObject, null, root, "FusePet");
            Button(detail.petZoomButton, null, root, "petZoominButtonPressed");
            Button(detail.petZoomBackButton, null, root, "petZoomOutButtonPressed");
            Button(detail.closeButton, null, root, "CloseView");
            detail.fusionAnimationPrefab = Prefab("FusionAnimation", Fusion);
        }

        static void Fusion(GameObject root)
        {
            FusionAnimationScript fusion = root.AddComponent<FusionAnimationScript>();
            fusion.HelperPetParent1.SetActive(false);
            fusion.HelperPetParent2.SetActive(false);
            fusion.HelperPetParent3.SetActive(false);
            Button(root, "FusionCloseButton", root, "DestroyThis");
        }

        // The team editor: one page per team, three member slots each, paged by the arrows.
        static void TeamBoard(GameObject root)
        {
            root.transform.localPosition = Centre;
            root.tag = "TeamManagementBoard";
            GameObject view = root.transform.Find("TeamScrollPanel").gameObject;
            TeamManagerScrollPanel teams = view.AddComponent<TeamManagerScrollPanel>();
            view.AddComponent<UIDraggablePanel>();
            teams.cellPrefab = Prefab("TeamCell", TeamCell);
            Button(teams.rightButton, null, view, "RightButtonPressed");
            Button(teams.leftButton, null, view, "LeftButtonPressed");
        }

        static void TeamCell(GameObject root)
        {
            TeamManagerScrollCell cell = root.AddComponent<TeamManagerScrollCell>();
            Button(root, "AutoConfigButton", root, "AutoConfigButtonPressed");
            Transform members = root.transform.Find("Members");
            TeamMemeberSelectionControl[] slots = { cell.team1Selection, cell.team2Selection, cell.team3Selection };
            for (int i = 0; i < slots.Length; i++)
            {
                // A slot finds its TeamManagerScrollPanel three parents up: slot, Members, cell, panel.
                slots[i].transform.parent = members;
                slots[i].transform.localPosition = new Vector3(-300f + 300f * i, 300f, 0f);
                slots[i].memberIndex = i;
                Parts(slots[i].aPetInfoContainerScript);
                TeamButtonReaction press = slots[i].transform.Find("MemberButton").gameObject.AddComponent<TeamButtonReaction>();
                press.aPetInfoContainerScript = slots[i].aPetInfoContainerScript;
                press.detailViewPrefab = Prefab("CollectionDetailView", DetailView);
                Parts(press);
                Button(press.gameObject, null, press.gameObject, "LoadDetailView");
            }
        }

        // The sell board: eight slots filled by drops below y -0.3, their totals, and the sell button.
        static void SellBoard(GameObject root)
        {
            root.transform.localPosition = Centre;
            SellManagerBoardScript board = root.AddComponent<SellManagerBoardScript>();
            Transform items = root.transform.Find("Items");
            board.itemButtons = new UIButton[8];
            board.bgSprites = new UISprite[8];
            board.aPetInfoContainerScripts = new PetInfoContainerScript[8];
            for (int i = 0; i < 8; i++)
            {
                // A slot's button finds the board two parents up: button, Items, board.
                GameObject item = items.Find("Item" + i).gameObject;
                board.itemButtons[i] = item.AddComponent<UIButton>();
                Parts(item.AddComponent<SellItemButtonReaction>());
                board.bgSprites[i] = root.transform.Find("Slot" + i).gameObject.AddComponent<UISprite>();
                board.aPetInfoContainerScripts[i] = item.transform.Find("PetInfo").gameObject.AddComponent<PetInfoContainerScript>();
                Parts(board.aPetInfoContainerScripts[i]);
            }
            Button(board.sellButton.gameObject, null, root, "SellButtonPressed");
        }

        /// <summary>The prefab at Resources "Collections/name": a blank asset that fill gives its scripts and values.</summary>
        static GameObject Prefab(string name, Action<GameObject> fill)
        {
            Prefabs.Register("Collections/" + name, fill);
            return (GameObject)Resources.Load("Collections/" + name);
        }

        /// <summary>A button on parent's child name (or on parent itself): a tap sends function(param) to target.</summary>
        static GameObject Button(GameObject parent, string name, GameObject target, string function, params string[] param)
        {
            GameObject button = name == null ? parent : parent.transform.Find(name).gameObject;
            if (button.GetComponent<Collider>() == null) button.AddComponent<BoxCollider>();
            button.AddComponent<ButtonAnimationAndFunctionCallHandler>();
            ButtonFunctionCallOption option = button.GetComponent<ButtonFunctionCallOption>();
            option.functionCallTargetObj = target;
            option.functionName = function;
            option.hasParameters = param.Length > 0;
            option.param = param;
            return button;
        }

        static GameObject[] Stars(GameObject root, int count)
        {
            return Enumerable.Range(1, count).Select(i => root.transform.Find("Star" + i).gameObject).ToArray();
        }

        /// <summary>
        /// The parts of a script deeper in a prefab than the engine fills: each empty object or component field gets a
        /// child of that name.
        /// </summary>
        static void Parts(Component script)
        {
            foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                if (field.GetValue(script) != null || (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))) continue;
                GameObject part = script.transform.Find(field.Name).gameObject;
                field.SetValue(script, type == typeof(GameObject) ? (object)part : part.GetComponent(type));
            }
        }
    }
}
