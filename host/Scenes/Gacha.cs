using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The gacha scene: the HUD, the machine list (GachaController and its GachaScrollPanelScript, one GachaScrollCell
    /// a machine) and the machine's detail (GachaDetailScript: its prize pages, PlayButton and CloseButton); and the
    /// reveal prefabs that the detail instantiates (Standard/PremiumGachaAnimationv2: EggButton, CloseButton, the info
    /// panels, four rarity crystals and their break effects). The object "Gacha" loads the screen's tutorial when the
    /// tutorial data names it (parentObject "Gacha"); its prefab Tutorials/Gacha_01 has two pages, the second with a
    /// NextButton that ends it.
    /// </summary>
    public static class Gacha
    {
        public static void Build()
        {
            Scenes.Create("2DCamera", typeof(Camera), typeof(UICamera));
            GameObject panel = Scenes.Create("Panel", typeof(MainHudController));
            StoreParts.AddTo(panel);
            MainScene.Button(panel.transform.Find("HomeButton").gameObject, panel, "HomeButtonPressed");
            GachaController controller = Scenes.Create("GachaController", typeof(GachaController)).GetComponent<GachaController>();
            controller.aGachaScrollPanelScript.cellPrefab = Prefab("GachaScrollCell", cell =>
            {
                cell.AddComponent<BoxCollider>();
                GachaScrollCellItemContainerScript card = cell.AddComponent<GachaScrollCellItemContainerScript>();
                MainScene.Button(card.leftArrow, cell, "LeftButtonPressed");
                MainScene.Button(card.rightArrow, cell, "RightButtonPressed");
            });
            GachaDetailScript detail = controller.aGachaDetailScript;
            detail.aGachaDetailPetScroll.cellPrefab = Prefab("GachaDetailPetCell", cell => cell.AddComponent<GachaDetailPetCellScript>());
            MainScene.Button(detail.transform.Find("PlayButton").gameObject, detail.gameObject, "PlayButtonPressed");
            MainScene.Button(detail.transform.Find("CloseButton").gameObject, detail.gameObject, "CloseButtonPressed");
            detail.gameObject.SetActive(false);
            Prefabs.Register("StandardGachaAnimationv2", Reveal);
            Prefabs.Register("PremiumGachaAnimationv2", Reveal);
            Scenes.Create("Gacha", typeof(TutorialLoadingScript));
            Prefabs.Register("Tutorials/Gacha_01", tutorial =>
            {
                tutorial.tag = "Tutorial";
                tutorial.AddComponent<GachaTutorial_01_script>().aGamePreviewObjectPrefab = (GameObject)Resources.Load("GamePreview_v2");
                GameObject[] pages = { tutorial.transform.Find("Page1").gameObject, tutorial.transform.Find("Page2").gameObject };
                tutorial.AddComponent<LoadedTutorialManager>().tutorialObjects = pages;
                MainScene.Button(pages[1].transform.Find("NextButton").gameObject, tutorial, "NextButtonPressed");
            });
        }

        /// <summary>The reveal: the stats sit in the pet panel and the amount in the item panel, each counter under its container.</summary>
        static void Reveal(GameObject root)
        {
            GachaAnimationScript reveal = root.AddComponent<GachaAnimationScript>();
            reveal.attackLabelContainer.transform.parent = reveal.petInfoContainer.transform;
            reveal.healthLabelContainer.transform.parent = reveal.petInfoContainer.transform;
            reveal.affinitySprite.transform.parent = reveal.petInfoContainer.transform;
            reveal.attackCounter.transform.parent = reveal.attackLabelContainer.transform;
            reveal.HealthCounter.transform.parent = reveal.healthLabelContainer.transform;
            reveal.currencyIcon.transform.parent = reveal.itemInfoContainer.transform;
            reveal.currentyAmountLabel.transform.parent = reveal.itemInfoContainer.transform;
            reveal.eggCristalObjects = Enumerable.Range(1, 4).Select(i => (GameObject)Resources.Load("Gacha/Crystal" + i)).ToArray();
            reveal.eggCristalBreakObjects = Enumerable.Range(1, 4).Select(i => (GameObject)Resources.Load("Gacha/CrystalBreak" + i)).ToArray();
            MainScene.Button(reveal.eggButtonContainer.transform.Find("EggButton").gameObject, root, "EggButtonPressed", "1");
            MainScene.Button(reveal.closeButtonContainer.transform.Find("CloseButton").gameObject, root, "CloseGachaAnimation");
        }

        static GameObject Prefab(string name, Action<GameObject> fill)
        {
            Prefabs.Register("Gacha/" + name, fill);
            return (GameObject)Resources.Load("Gacha/" + name);
        }
    }
}
