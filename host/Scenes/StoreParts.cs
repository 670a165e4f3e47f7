using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>
    /// The store's parts (not a scene): the HUD's add-coins, add-gems and add-hearts buttons, the cheat store
    /// (StoreController with its four buttons), and what the store prefabs hold: StoreContainer (GameStore, its
    /// list of StoreCell rows, each with a BuyButton, and a CloseButton) and StoreConfirmation (OkButton,
    /// CloseButton).
    /// </summary>
    public static class StoreParts
    {
        /// <summary>Adds the store buttons to the HUD and registers the store prefabs.</summary>
        public static void AddTo(GameObject hud)
        {
            Button(Child(hud, "AddCoinButton"), "AddCoinButtonPressed", hud);
            Button(Child(hud, "AddGemButton"), "AddGemButtonPressed", hud);
            Button(Child(hud, "AddHeartButton"), "AddHeartButtonPressed", hud);
            Prefabs.Register("StoreCell", cell =>
            {
                cell.AddComponent<CellItemScript>();
                Button(Child(cell, "BuyButton"), "TradeButtonPressed", cell);
            });
            Prefabs.Register("StoreScrollPanel", list =>
            {
                StoreScrollPanelScript panel = list.AddComponent<StoreScrollPanelScript>();
                panel.cellPrefab = (GameObject)Resources.Load("StoreCell");
                panel.cellStep = new Vector3(0, -120, 0);
            });
            Prefabs.Register("StoreContainer", store =>
            {
                GameStore gameStore = store.AddComponent<GameStore>();
                gameStore.storeScrollPanelPrefab = (GameObject)Resources.Load("StoreScrollPanel");
                Button(Child(store, "CloseButton"), "CloseAnimation", store).AddComponent<StoreCloseButtonScript>();
            });
            Prefabs.Register("StoreConfirmation", popup =>
            {
                popup.AddComponent<StoreConfirmController>();
                Button(Child(popup, "OkButton"), "OkButtonPressed", popup);
                Button(Child(popup, "CloseButton"), "CloseButtonPressed", popup);
            });
        }

        /// <summary>The cheat store: a tap on one of its buttons gives coins or gems, or buys space or a health pack with coins.</summary>
        public static void CheatStore()
        {
            GameObject cheats = Scenes.Create("CheatStore", typeof(StoreController));
            Button(Child(cheats, "GiveCoinsButton"), "GiveStandard", cheats);
            Button(Child(cheats, "GiveGemsButton"), "GivePremium", cheats);
            Button(Child(cheats, "BuySpaceButton"), "GiveSpace", cheats);
            Button(Child(cheats, "BuyHealthPackButton"), "BuyHealthPack", cheats);
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        /// <summary>An NGUI button: a tap sends function to target.</summary>
        static GameObject Button(GameObject button, string function, GameObject target)
        {
            button.AddComponent<BoxCollider>();
            ButtonFunctionCallOption option = button.AddComponent<ButtonFunctionCallOption>();
            option.functionName = function;
            option.functionCallTargetObj = target;
            button.AddComponent<ButtonAnimationAndFunctionCallHandler>();
            return button;
        }
    }
}
